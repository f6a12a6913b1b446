/*
 * Reports one interface's speed as a read-only Gauge32, reading NetworkInterface.Speed on every
 * GET. It substitutes 0 when the platform does not support that property. The OID ends in the
 * interface index.
 */
using System;
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class QueueStackSymbolSite : ScalarObject
    {
        private readonly NetworkInterface networkInterface;

        public QueueStackSymbolSite(int index, NetworkInterface networkInterface) : 
            base("1.3.6.1.2.1.2.2.1.5.{0}", index)
        {
            this.networkInterface = networkInterface;
        }

        public override ISnmpData Data
        {
            get
            {
                // Only PlatformNotSupportedException is caught. Any other exception from Speed
                // leaves the getter.
                try
                {
                    // Speed is queried per request, so a link change shows up on the next GET.
                    return new Gauge32(networkInterface.Speed);
                }
                catch (PlatformNotSupportedException)
                {
                    // Ubuntu 14.10 running Mono reliably gives PlatformNotSupportedException.
                    return new Gauge32(0);
                }

            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
