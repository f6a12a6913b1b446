/*
 * Exposes one network interface's count of unicast packets sent as a read-only SNMP
 * interface-table object at column 17. The caller's row index completes the OID.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class AspectContextActivityQueue : ScalarObject
    {
        private readonly NetworkInterface currentKeywords;

        public AspectContextActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.17.{0}", queryHeader)
        {
            this.currentKeywords = currentKeywords;
        }
    
        public override ISnmpData Data
        {
            get
            {
                // The statistics are queried on each get rather than stored, so repeated reads
                // follow the live counter. Row index 1 answers at 1.3.6.1.2.1.2.2.1.17.1.
                return new Counter32(currentKeywords.GetIPStatistics().UnicastPacketsSent);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
