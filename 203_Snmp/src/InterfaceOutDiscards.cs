using System;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Read-only row of the interface table at column 19, indexed by queryHeader; the outbound
    /// discard count is read live from the interface on every get.
    /// </summary>
    internal sealed class InterfaceOutDiscards : ScalarObject
    {
        private readonly NetworkInterface currentKeywords;

        public InterfaceOutDiscards(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.19.{0}", queryHeader)
        {
            this.currentKeywords = currentKeywords;
        }
    
        public override ISnmpData Data
        {
            get
            {
                try
                {
                    return new Counter32(currentKeywords.GetIPStatistics().OutgoingPacketsDiscarded);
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
