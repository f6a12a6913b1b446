/*
 * Exposes one network interface's count of non-unicast packets sent as a read-only Counter32 at
 * interface-table column 18. The value is read live on each get. Where the platform cannot supply
 * this statistic, the object answers 0 instead of failing.
 */
using System;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class TextFileSettingsActivityQueue : ScalarObject
    {
        private readonly NetworkInterface currentKeywords;

        public TextFileSettingsActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.18.{0}", queryHeader)
        {
            this.currentKeywords = currentKeywords;
        }
    
        public override ISnmpData Data
        {
            get
            {
                // Queried fresh on every get. Row index 2 answers at OID 1.3.6.1.2.1.2.2.1.18.2.
                try
                {
                    return new Counter32(currentKeywords.GetIPStatistics().NonUnicastPacketsSent);
                }
                catch (System.PlatformNotSupportedException)
                {
                    return new Counter32(0);
                }
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
