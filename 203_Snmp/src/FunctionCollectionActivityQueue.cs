/*
 * Exposes one network interface's speed as a read-only Gauge32 at interface-table column 5. Each
 * get reads the speed live. Where the platform cannot report the speed, the object answers 0
 * instead of failing the request.
 */
using System;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class FunctionCollectionActivityQueue : ScalarObject
    {
        private readonly NetworkInterface currentKeywords;

        public FunctionCollectionActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.5.{0}", queryHeader)
        {
            this.currentKeywords = currentKeywords;
        }
    
        public override ISnmpData Data
        {
            get
            {
                // Speed is queried on every get, so a changed link rate shows up on the next read.
                try
                {
                    return new Gauge32(currentKeywords.Speed);
                }
                catch (System.PlatformNotSupportedException)
                {
                    return new Gauge32((uint)0);
                }
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
