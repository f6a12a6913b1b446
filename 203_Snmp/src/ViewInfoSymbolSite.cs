/*
 * Reports one interface's physical address bytes as a read-only OctetString. The bytes are
 * captured once at construction, and the OID ends in the interface index.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class ViewInfoSymbolSite : ScalarObject
    {
        private readonly ISnmpData cachedData;

        public ViewInfoSymbolSite(int index, NetworkInterface networkInterface) : 
            base("1.3.6.1.2.1.2.2.1.6.{0}", index)
        {
            // Optimization: this is supposed to be immutable, so don't ask the OS over and over.
            cachedData = new OctetString(networkInterface.GetPhysicalAddress().GetAddressBytes());
        }

        public override ISnmpData Data
        {
            get
            {
                // Returns the bytes captured at construction, so a later address change is not
                // reflected.
                return cachedData;
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
