/*
 * Serves the constant ObjectIdentifier 0.0 as a read-only value. Its OID ends in the given index,
 * so index 2 is served at 1.3.6.1.2.1.2.2.1.22.2.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class TreeNodeQueueSymbolSite : ScalarObject
    {
        private readonly ISnmpData cachedData;

        public TreeNodeQueueSymbolSite(int index, NetworkInterface networkInterface) : 
            base("1.3.6.1.2.1.2.2.1.22.{0}", index)
        {
            // Created once in the constructor, so every GET returns this same instance.
            cachedData = new ObjectIdentifier("0.0");
        }

        public override ISnmpData Data
        {
            get
            {
                return cachedData;
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
