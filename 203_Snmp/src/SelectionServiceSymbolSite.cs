/*
 * Serves a fixed TimeTicks value, given at construction, as a read-only value. Its OID ends in the
 * index, so index 3 is served at 1.3.6.1.2.1.1.9.1.4.3.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class SelectionServiceSymbolSite : ScalarObject
    {
        private readonly TimeTicks cachedData;
        public SelectionServiceSymbolSite(int index, TimeTicks upTime) : base("1.3.6.1.2.1.1.9.1.4.{0}", index)
        {
            // The time is stored once, so later GETs keep returning the constructor's value rather
            // than advancing.
            cachedData = upTime;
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
