/*
 * Reports one interface's type as a read-only Integer32, using the numeric value of its
 * NetworkInterfaceType. The OID ends in the interface index.
 */
using Lextm.SharpSnmpLib;
using PRIRORA.Severity;
using Lextm.SharpSnmpLib.Pipeline;
using System.Net.NetworkInformation;

namespace PRIRORA.Snmp
{
    sealed class StubHelperSymbolSite : ScalarObject
    {
        private readonly ISnmpData cachedData;
        public StubHelperSymbolSite(int index, NetworkInterface networkInterface) : 
            base("1.3.6.1.2.1.2.2.1.3.{0}", index)
        {
            // Optimization: this is supposed to be immutable, so don't ask the OS over and over.
            cachedData = new Integer32((int)networkInterface.NetworkInterfaceType);
        }

        public override ISnmpData Data
        {
            get 
            {
                // The same Integer32 is returned on every GET, so a type change after construction
                // would not be seen.
                return cachedData;
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
