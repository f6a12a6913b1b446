/*
 * Serves a fixed TimeTicks value as the read-only sysORTable column 4 entry for one row. The ticks
 * given at construction are returned on every get, and sets fail.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class DockingPaneSerializerActivityQueue : ScalarObject
    {
        private readonly TimeTicks firstUserData;

        /// <summary>
        /// The time is captured once, so later reads do not advance. Index 1 gives OID
        /// 1.3.6.1.2.1.1.9.1.4.1.
        /// </summary>
        public DockingPaneSerializerActivityQueue(int queryHeader, TimeTicks currentKeywords)
            : base("1.3.6.1.2.1.1.9.1.4.{0}", queryHeader)
        {
            firstUserData = currentKeywords;
        }
    
        public override ISnmpData Data
        {
            get
            {
                return firstUserData;
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
