/*
 * Keeps a static set of address checkers. An address counts as allocated only when some registered
 * checker recognises it and reports it as allocated. Subclasses register through
 * AddAddressChecker, and they can use IsDomainInOperatorLayer for their own checks.
 */
namespace PRIRORA.DualDomainRouting.RouteInhibition
{
    using System.Collections.Generic;
    using SolraLor;
    using SolraLor.Domains;
    using UtilsLib;

    public abstract class DualDomainAllocationChecker
    {
        /// <summary>
        /// The domains manager is captured once, when the type is initialised.
        /// </summary>
        private static readonly DomainsManager DomainsManagerInstance = NetManager.Instance.Domains;
        /// <summary>
        /// This set is also the lock object. Registering the same checker twice leaves a single
        /// entry.
        /// </summary>
        private static readonly HashSet<DualDomainAllocationChecker> _addressCheckers = new HashSet<DualDomainAllocationChecker>();

        protected DualDomainAllocationChecker()
        {
        }

        /// <summary>
        /// Return false when this checker does not handle the address; its out value is then
        /// ignored.
        /// </summary>
        protected abstract bool TryCheckAddress(Address address, out bool isAddressAllocatedForDualDomain);

        public static void AddAddressChecker(DualDomainAllocationChecker addressChecker)
        {
            lock (_addressCheckers)
            {
                _addressCheckers.Add(addressChecker);
            }
        }

        internal static bool IsAllocatedForDualDomain(Address address)
        {
            lock (_addressCheckers)
            {
                // The checkers run while the lock is held. The first checker that recognises the
                // address and reports it allocated ends the search.
                foreach (var availableChecker in _addressCheckers)
                {
                    bool isAllocated;
                    if (availableChecker.TryCheckAddress(address, out isAllocated))
                    {
                        if (isAllocated)
                        {
                            return true;
                        }
                    }
                }

                // Also the result when no checkers are registered.
                return false;   
            }
        }

        protected static bool IsDomainInOperatorLayer(Address domainAddress)
        {
            var domain = DomainsManagerInstance.GetDomain(domainAddress);
            PriroraAssert.Assert(domain != null, "domain is null");
            // True when the VirtualTieLines bit is among the domain's layers.
            return domain.Layers.HasBitFlag(Layers.VirtualTieLines);
        }
    }
}
