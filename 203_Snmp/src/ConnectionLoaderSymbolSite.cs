/*
 * Serves a fixed OctetString description, given at construction, as a read-only value. Its OID
 * ends in the index, so index 2 is served at 1.3.6.1.2.1.1.9.1.3.2.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class ConnectionLoaderSymbolSite : ScalarObject
    {
        private readonly OctetString cachedData;
        public ConnectionLoaderSymbolSite(int index, OctetString description) : base("1.3.6.1.2.1.1.9.1.3.{0}", index)
        {
            cachedData = description;
        }
                
        public override ISnmpData Data
        {
            get
            {
                // Every GET returns the same instance that was passed to the constructor.
                return cachedData; ;
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
