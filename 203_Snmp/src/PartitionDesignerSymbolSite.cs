/*
 * Reports one interface's output queue length as a read-only Gauge32, read from the OS on every
 * GET. The OID ends in the interface index given to the constructor.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class PartitionDesignerSymbolSite : ScalarObject
    {
        private readonly NetworkInterface networkInterface;

        public PartitionDesignerSymbolSite(int index, NetworkInterface networkInterface) : 
            base("1.3.6.1.2.1.2.2.1.21.{0}", index)
        {
            this.networkInterface = networkInterface;
        }

        public override ISnmpData Data
        {
            get
            {
                // Gauge32 suits a value that can fall as well as rise, unlike the Counter32 used
                // for the byte and packet totals.
                return new Gauge32(networkInterface.GetIPStatistics().OutputQueueLength);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
