/*
 * Exposes one network interface's output queue length as a read-only Gauge32 at interface-table
 * column 21. The caller's row index completes the OID.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class ReferenceListActivityQueue : ScalarObject
    {
        private readonly NetworkInterface currentKeywords;

        public ReferenceListActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.21.{0}", queryHeader)
        {
            this.currentKeywords = currentKeywords;
        }
    
        public override ISnmpData Data
        {
            get
            {
                // Read live on each get, so the gauge can rise or fall between polls. Row index 1
                // answers at OID 1.3.6.1.2.1.2.2.1.21.1.
                return new Gauge32(currentKeywords.GetIPStatistics().OutputQueueLength);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
