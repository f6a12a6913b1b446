using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Resolves destination addresses for a routing client.
    /// </summary>
    internal abstract class DialogEventArgsBuilderType : EphemeralObject
    {
        /// <summary>
        /// Routing context.
        /// </summary>
        private IRoutingContext routingContext;

        /// <summary>
        /// Initializes a new instance of the type.
        /// </summary>
        /// <param name="address">Address of routing assigner.</param>
        /// <param name="clientId">Routing client id.</param>
        protected DialogEventArgsBuilderType(IRoutingContext address, HostID clientId)
        {
            this.routingContext = address;
            this.ClientId = clientId;
        }

        /// <summary>
        /// Returns the routing context.
        /// </summary>
        protected IRoutingContext CloseWindowAndClearCommand
        {
            get { return this.routingContext; }
        }

        /// <summary>
        /// Returns the DomainsManager associated with the host network.
        /// </summary>
        protected DomainsManager GenerateOptionsAndClearCommand
        {
            get { return this.CloseWindowAndClearCommand.NetManager.Domains; }
        }

        /// <summary>
        /// Clients
        /// </summary>
        public HostID ClientId
        {
            get;
            private set;
        }

        #region methods

        /// <summary>
        /// Evaluate
        /// </summary>
        public IEnumerable<ResourceLayoutBuilderType[]> SortDomainAndClearCommand(IEnumerable<Address> destinations)
        {
            // Results are produced lazily, one destination per pass, each wrapped in a one-element
            // array so every destination forms its own group in the jagged result.
            foreach (var destination in destinations)
            {
                yield return new[] { this.CheckDestination(destination) };
            }
        }

        /// <summary>
        /// Resolves the destination and evaluates its result.
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        private ResourceLayoutBuilderType CheckDestination(Address destination)
        {
            // A null domain from the redirector is handled in GetTargetAddress as fully masked.
            Domain domain = GenerateOptionsAndClearCommand.Redirector.GetRedirectedDomain(destination);
            Address target = GetTargetAddress(domain);

            // The result is evaluated against the resolved target, not the address that was asked
            // for.
            return new ResourceLayoutBuilderType { Address = target, Result = AllocateActivatorAndClearCommand(target) };
        }

        /// <summary>
        /// Takes a domain and gets final action  that it copies to.  This is
        /// to handle indirect tests like aggregates or masked tests.
        /// </summary>
        /// <param name="domain">Domain.</param>
        /// <returns>Result.</returns>
        private Address GetTargetAddress(Domain domain)
        {
            // No domain means nothing can be routed, so the fully masked address stands in as the
            // target.
            if (domain == null)
                return Address.FullyMasked;

            Address destination = domain.Aliasing;

            // A domain without an alias is its own target.
            if (destination == Domain.NoAlias)
                return domain.Address;

            // An alias that already names a component needs no further lookup.
            if (destination.IsComponent)
                return destination;

            // For a non-component alias, only the first masked subdomain is used; any others are
            // ignored.
            Domain cand = this.GenerateOptionsAndClearCommand.GetSubDomains(destination, IoStyle.Unspecified, Signals.Masked).FirstOrDefault();

            if (cand == null)
                return Address.FullyMasked;

            return cand.Address;
        }

        /// <summary>
        /// dynamically dispose of allocated resources.
        /// </summary>
        /// <param name="disposing">true = disposing, false = finalizing.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping the context means the context-based properties must not be used
                    // after disposal.
                    this.routingContext = null;
                }
            }
            finally
            {
                // Runs even if the cleanup above throws, so the base disposal always happens.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Checks whether the address is qualified below the registered level.
        /// </summary>
        /// <param name="addr">Address.</param>
        /// <returns>True if below the registered level.</returns>
        private static bool IsBelowRegistered(Address addr)
        {
            return (addr.QualifiedTo) < Permission.Registered;
        }
        #endregion helper

        #region properties

        #endregion properties

        #region functions

        private ResourceLayoutBuilderType CheckDomain(Domain domain)
        {
            return this.CheckDestination(domain.Address);
        }
        #endregion functions

        /// <summary>
        /// Evaluates the routing result for the given address.
        /// </summary>
        protected abstract Result AllocateActivatorAndClearCommand(Address id);
    }
}
