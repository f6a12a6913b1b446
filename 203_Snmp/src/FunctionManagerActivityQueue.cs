/*
 * Exposes one network interface's hardware address as a read-only OctetString at interface-table
 * column 6. The bytes are captured when the object is built and returned on every get.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class FunctionManagerActivityQueue : ScalarObject
    {
        private readonly ISnmpData firstUserData;

        public FunctionManagerActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.6.{0}", queryHeader)
        {
            // Reads the address once at construction, so a later change on the interface is not
            // reflected. Each address byte becomes one octet of the string.
            firstUserData = new OctetString(currentKeywords.GetPhysicalAddress().GetAddressBytes());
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
