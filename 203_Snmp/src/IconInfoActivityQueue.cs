/*
 * Exposes one network interface's count of bytes sent as a read-only Counter32 at interface-table
 * column 16. The caller's row index completes the OID.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class IconInfoActivityQueue : ScalarObject
    {
        private readonly NetworkInterface currentKeywords;

        public IconInfoActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.16.{0}", queryHeader)
        {
            this.currentKeywords = currentKeywords;
        }
    
        public override ISnmpData Data
        {
            get
            {
                // Queried live on each get. Row index 2 answers at OID 1.3.6.1.2.1.2.2.1.16.2 with
                // the interface's current sent-byte count.
                return new Counter32(currentKeywords.GetIPStatistics().BytesSent);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
