/*
 * Serves a read-only SNMP value: the count of outgoing packets with errors on one network
 * interface, read from the OS on every GET. The OID ends in the constructor's index, so index 2 is
 * served at 1.3.6.1.2.1.2.2.1.20.2.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class AssemblySettingsSymbolSite : ScalarObject
    {
        private readonly NetworkInterface networkInterface;

        public AssemblySettingsSymbolSite(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.20.{0}", index)
        {
            this.networkInterface = networkInterface;
        }

        public override ISnmpData Data
        {
            get
            {
                // Statistics are read fresh on each request, not stored between requests.
                return new Counter32(networkInterface.GetIPStatistics().OutgoingPacketsWithErrors);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
