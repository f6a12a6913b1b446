/*
 * Serves a read-only Integer32 equal to its own index. The index is both the OID's last arc and
 * the value, so index 4 is served at 1.3.6.1.2.1.1.9.1.1.4 with value 4.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class NodeCollectionSymbolSite : ScalarObject
    {
        private readonly ISnmpData cachedData;

        public NodeCollectionSymbolSite(int index) : base("1.3.6.1.2.1.1.9.1.1.{0}", index)
        {
            // Built once in the constructor, so every GET returns this same object.
            cachedData = new Integer32(index);
        }
        
        public override ISnmpData Data
        {
            get
            {
                return cachedData; ;
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
