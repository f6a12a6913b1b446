/*
 * Serves a fixed OctetString as the read-only sysORTable column 3 entry for one row. The text
 * given at construction is returned on every get, and sets are refused.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class DialogSiteActivityQueue : ScalarObject
    {
        private readonly OctetString firstUserData;

        /// <summary>
        /// Index 5 gives OID 1.3.6.1.2.1.1.9.1.3.5. The string is stored as given and never
        /// rebuilt.
        /// </summary>
        public DialogSiteActivityQueue(int queryHeader, OctetString currentKeywords)
            : base("1.3.6.1.2.1.1.9.1.3.{0}", queryHeader)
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
