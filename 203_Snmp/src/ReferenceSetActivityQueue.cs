/*
 * Serves interface-table column 22 for one row as the constant object identifier 0.0. The value is
 * read-only.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class ReferenceSetActivityQueue : ScalarObject
    {
        private readonly ISnmpData firstUserData;

        public ReferenceSetActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.22.{0}", queryHeader)
        {
            // The value does not depend on the interface. Every row built here answers with 0.0,
            // for example at OID 1.3.6.1.2.1.2.2.1.22.3 for index 3.
            firstUserData = new ObjectIdentifier("0.0");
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
