/*
 * Serves a read-only SNMP value: the number of bytes one network interface has sent, read from the
 * OS on every GET. The OID's last arc is the index given to the constructor, so index 3 is served
 * at 1.3.6.1.2.1.2.2.1.16.3.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class ActivatorInvokerSymbolSite : ScalarObject
    {        
        private readonly NetworkInterface networkInterface;

        public ActivatorInvokerSymbolSite(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.16.{0}", index)
        {
            this.networkInterface = networkInterface;
        }

        public override ISnmpData Data
        {
            get
            {
                // Statistics are fetched on each request and nothing is cached, so every GET sees
                // the current total.
                return new Counter32(networkInterface.GetIPStatistics().BytesSent);
            }
            set
            {
                // Any SET on this object fails, as it does for every scalar in these files.
                throw new AccessFailureException();
            }
        }
    }
}
