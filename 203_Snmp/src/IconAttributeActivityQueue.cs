/*
 * Serves the sysORTable column 1 entry for one row, whose value is the row index itself. It is
 * read-only.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class IconAttributeActivityQueue : ScalarObject
    {
        private readonly ISnmpData firstUserData;

        public IconAttributeActivityQueue(int queryHeader)
            : base("1.3.6.1.2.1.1.9.1.1.{0}", queryHeader)
        {
	        // The value mirrors the index. For example, index 4 answers at OID
	        // 1.3.6.1.2.1.1.9.1.1.4 with the value 4.
	        firstUserData = new Integer32(queryHeader);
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
