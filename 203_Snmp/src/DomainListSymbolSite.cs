/*
 * Serves a read-only SNMP value: the count of unicast packets one network interface has sent,
 * queried from the OS on each GET. The OID's last arc is the interface index, so index 1 is served
 * at 1.3.6.1.2.1.2.2.1.17.1.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class DomainListSymbolSite : ScalarObject
    {
        private readonly NetworkInterface networkInterface;

        public DomainListSymbolSite(int index, NetworkInterface networkInterface) :
            base("1.3.6.1.2.1.2.2.1.17.{0}", index)
        {
            this.networkInterface = networkInterface;
        }

        public override ISnmpData Data
        {
            get
            {
                // No exception handling here, unlike the non-unicast counter, so any exception
                // from the statistics call leaves the getter.
                return new Counter32(networkInterface.GetIPStatistics().UnicastPacketsSent);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
