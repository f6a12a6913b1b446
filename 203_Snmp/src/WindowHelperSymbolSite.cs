/*
 * Reports the count of non-unicast packets one interface has sent, as a read-only Counter32 read
 * from the OS on every GET. It returns 0 when the platform cannot supply that statistic. The OID
 * ends in the interface index.
 */
using System;
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class WindowHelperSymbolSite : ScalarObject
    {
        private readonly NetworkInterface networkInterface;

        public WindowHelperSymbolSite(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.18.{0}", index)
        {
            this.networkInterface = networkInterface;
        }

        public override ISnmpData Data
        {
            get
            {
                // Only PlatformNotSupportedException is turned into 0. A manager cannot tell that
                // 0 from a real count of zero.
                try
                {
                    // Statistics are fetched on every request and not cached.
                    return new Counter32(networkInterface.GetIPStatistics().NonUnicastPacketsSent);
                }
                catch (PlatformNotSupportedException)
                {
                    // Mono (Linux) gives a PlatformNotSupportedException for NonUnicastPacketsSent, UnicastPacketsSent, NonUnicastPacketsReceived, and UnicastPacketsReceived.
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
