/*
 * Serves a fixed object identifier as the read-only sysORTable column 2 entry for one row. Every
 * get returns the value stored at construction unchanged, and any set is refused with an access
 * failure.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class ActivitySettingsActivityQueue : ScalarObject
    {
        private readonly ObjectIdentifier firstUserData;

        /// <summary>
        /// The index fills the {0} placeholder, so index 2 gives OID 1.3.6.1.2.1.1.9.1.2.2. The
        /// identifier passed in is kept as the answer.
        /// </summary>
        public ActivitySettingsActivityQueue(int queryHeader, ObjectIdentifier currentKeywords)
            : base("1.3.6.1.2.1.1.9.1.2.{0}", queryHeader)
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
