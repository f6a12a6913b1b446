/*
 * Exposes one network interface's count of outgoing packets with errors as a read-only SNMP
 * interface-table object at column 20. The caller's row index completes the OID. Each get reads
 * the value live from the interface.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class ActivityResolverActivityQueue : ScalarObject
    {
        private readonly NetworkInterface currentKeywords;

        public ActivityResolverActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.20.{0}", queryHeader)
        {
            this.currentKeywords = currentKeywords;
        }
    
        public override ISnmpData Data
        {
            get
            {
                // Nothing is cached, so every get calls GetIPStatistics again. With row index 3,
                // the object answers at OID 1.3.6.1.2.1.2.2.1.20.3.
                return new Counter32(currentKeywords.GetIPStatistics().OutgoingPacketsWithErrors);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
