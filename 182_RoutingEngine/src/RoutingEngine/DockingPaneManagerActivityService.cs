/*
 * Abstract base that turns requested addresses into groups of validation results for one client
 * host. ReduceEditorAndClonePane lazily yields one group per IO address, built from its nested
 * domains, or a one-entry group per component address. Each entry goes through ValidateAddress,
 * which follows redirection and aliasing, checks whether the client is authenticated for the
 * resolved domain, and picks its Result. Subclasses supply the Results for unresolvable and
 * not-permitted targets and the check for permitted domains.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Validation;
    using PRIRORA.UtilsLib;
    
    
    internal abstract class DockingPaneManagerActivityService : DisposableObject
    {
        
        private IRoutingContext context;
        
        private DomainsManager domains;
        
        /// <summary>
        /// Built once from the host id and used as the client for every authentication call.
        /// </summary>
        private readonly Address clientAddress;
        
        /// <summary>
        /// Result recorded for an address that resolves to no domain.
        /// </summary>
        protected abstract Result GenerateMenuItemAndClonePane { get; }
        
        /// <summary>
        /// Result recorded when the client lacks the Permitted flag for the resolved domain.
        /// </summary>
        protected abstract Result ConnectRegistryAndClonePane { get; }
        
        protected DockingPaneManagerActivityService(IRoutingContext context, HostID hostId)
        {
            this.context = context;
            this.domains = context.NetManager.Domains;
            this.clientAddress = new Address(hostId);
        }
        
        /// <summary>
        /// Gives subclasses the routing context; it returns null once managed disposal has run.
        /// </summary>
        protected IRoutingContext FormatOutlineAndClonePane
        {
            get
            {
                return this.context;
            }
        }
        
        /// <summary>
        /// Called only for a resolved domain the client is permitted on; the validator is passed on
        /// so implementations can inspect its other flags.
        /// </summary>
        protected abstract Result ResolveControlAndClonePane(Domain domain, ClientValidator validator);
        
        public IEnumerable<NetworkResolverActivityService[]> ReduceEditorAndClonePane(IEnumerable<Address> addresses)
        {
            // Materialised so that the validity check and the main loop see the same addresses and
            // enumerate the input only once.
            Address[] addressArray = Enumerable.ToArray(addresses);
            // Because this is an iterator, the check runs when enumeration starts rather than at
            // the call. A single address with QualifiedTo below 4 throws before any group is
            // yielded.
            if (Enumerable.Any(addressArray, address => (int)address.QualifiedTo < 4))
            {
                throw new ArgumentException("One or more addresses are invalid", "addresses");
            }
            foreach (Address address in addressArray)
            {
                if (address.IsIO)
                {
                    Domain[] nestedDomains = this.domains.GetNestedDomains(address, NetworkTypes.RoutingAssignerArgs.IoStyle.AudioVideoData, Signals.None);
                    // An IO address with no nested domains yields no group, so there can be fewer
                    // groups than addresses.
                    if (nestedDomains.Length == 0)
                    {
                        continue;
                    }
                    // The group's entries follow the order returned by GetNestedDomains.
                    yield return Enumerable.ToArray(Enumerable.Select(nestedDomains, domain => this.ValidateDomain(domain)));
                }
                else if (address.IsComponent)
                {
                    // Addresses that are neither IO nor component produce no group.
                    yield return new NetworkResolverActivityService[] {
                            this.ValidateAddress(address)};
                }
            }
        }
        
        private NetworkResolverActivityService ValidateAddress(Address address)
        {
            Domain domain = this.ResolveDomain(address);
            if (domain == null)
            {
                this.FormatOutlineAndClonePane.Trace.TraceEvent(TraceEventType.Verbose, 0, "\'{0}\' is unavailable for routing.", address);
                // With no domain to take an address from, the entry keeps the address exactly as
                // requested.
                return new NetworkResolverActivityService {
                            Address = address,
                            Result = this.GenerateMenuItemAndClonePane};
            }
            // An offline domain is only logged; validation still goes on and can succeed.
            if (domain.NetStatus != NetworkStatus.Online)
            {
                this.FormatOutlineAndClonePane.Trace.TraceEvent(TraceEventType.Warning, 0, "\'{0}\' is not online", domain);
            }
            // From here on, entries carry the resolved domain's address, which can differ from the
            // requested one after redirection or aliasing.
            Address domainAddress = domain.Address;
            ClientValidator validator = this.FormatOutlineAndClonePane.ClientManager.AuthenticateClientWithRespectToAddress(this.clientAddress, domainAddress);
            if (!validator.Result.HasBitFlag(ValidationCodes.Permitted))
            {
                return new NetworkResolverActivityService {
                            Address = domainAddress,
                            Result = this.ConnectRegistryAndClonePane};
            }
            return new NetworkResolverActivityService {
                        Address = domainAddress,
                        Result = this.ResolveControlAndClonePane(domain, validator)};
        }
        
        private Domain ResolveDomain(Address address)
        {
            // Resolution has two steps: apply the redirector, then follow any alias. A component
            // alias is looked up directly, and any other alias resolves to its first sub-domain.
            Domain domain = this.domains.Redirector.GetRedirectedDomain(address);
            if (domain == null)
            {
                return null;
            }
            Address alias = domain.Aliasing;
            if (alias == Domain.NoAlias)
            {
                return domain;
            }
            if (alias.IsComponent)
            {
                return this.domains.GetDomain(alias);
            }
            // This gives null when the alias has no sub-domains, and ValidateAddress then reports
            // the address as unavailable.
            return Enumerable.FirstOrDefault(this.domains.GetSubDomains(alias, NetworkTypes.RoutingAssignerArgs.IoStyle.AudioVideoData, Signals.None));
        }
        
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Only the references are dropped; clientAddress is readonly and stays set.
                if (canDisposeManagedResources)
                {
                    this.context = null;
                    this.domains = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        /// <summary>
        /// Nested domains go back through ValidateAddress by address, so they are redirected and
        /// alias-resolved again.
        /// </summary>
        private NetworkResolverActivityService ValidateDomain(Domain domain)
        {
            return this.ValidateAddress(domain.Address);
        }
    }
}
