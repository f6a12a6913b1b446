/*
 * Serves a fixed ObjectIdentifier value, given at construction, as a read-only value. Its OID ends
 * in the index, so index 1 is served at 1.3.6.1.2.1.1.9.1.2.1.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class PathCollectionSymbolSite : ScalarObject
    {
        private readonly ObjectIdentifier cachedData;

        public PathCollectionSymbolSite(int index, ObjectIdentifier id) : base("1.3.6.1.2.1.1.9.1.2.{0}", index)
        {
            // The identifier is stored as given, and each GET returns it unchanged.
            cachedData = id;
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
