/*
 * Registers a dual-domain allocation check for the local host's LDE virtual tie-lines sub-host.
 * Addresses nested under that sub-host are claimed, and they count as allocated for dual domain
 * only when their domain is not in the operator layer. All other addresses are declined.
 */
using PRIRORA.DualDomainRouting.RouteInhibition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.ConsoleIO;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class LdeVirtualTieLinesAllocationChecker : DualDomainAllocationChecker
    {
        public LdeVirtualTieLinesAllocationChecker()
        {
            // Built from the local host ID plus the fixed LDE virtual tie-lines sub-host ID,
            // before registration so the check can use it.
            tieLinesAddress = new Address(((Domain)Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost).Address.HostID,
                                          (ushort)SubHostIdExtensions.LdeVirtualTieLinesSubHostID);
            DualDomainAllocationChecker.AddAddressChecker(this);
        }

        private readonly Address tieLinesAddress;

        /// <summary>
        /// The return value says whether this checker handles the address; the out value matters
        /// only when it returns true.
        /// </summary>
        protected override bool TryCheckAddress(Address address, out bool isAddressAllocatedForDualDomain)
        {
            if (tieLinesAddress.Nests(address))
            {
                isAddressAllocatedForDualDomain = !DualDomainAllocationChecker.IsDomainInOperatorLayer(address);
                return true;
            }

            isAddressAllocatedForDualDomain = false;
            return false;
        }
    }
}
