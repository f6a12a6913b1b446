using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
    /// <summary>
    /// Holds a snapshot of the results produced by one layout, taken once at construction, and
    /// answers address and route lookups against it.
    /// </summary>
    internal sealed class ActivityServiceServerLayout : StubInfoServerLayout, IEnumerable<RoutingQueryResult> {
        private static ulong nextId;
        private static readonly object nextIdLock = new object();
        private readonly RoutingQueryResult[] results;
        private readonly ulong id;
        private NodeServerLayout query;

        /// <inheritdoc/>
        public ActivityServiceServerLayout(NodeServerLayout nextPropStore)
        {
            // The static counter is incremented under a lock, so two instances built
            // concurrently on different threads receive distinct ids.
            lock (nextIdLock) {
                id = nextId++;
            }
            Query = nextPropStore;
            // The results are copied into an array once, so later changes in the layout are not
            // seen by AttachCommand or the enumerator.
            results = nextPropStore.NavigateClient().ToArray();
        }

        /// <inheritdoc/>
        public ulong UnregisterGroup
        {
            get {
                return id;
            }
        }

        private static NetManager Manager {
            get {
                return Router.CleanAddin.UncheckMethod;
            }
        }

        private NodeServerLayout Query {
            get {
                return query;
            }
            set {
                query = value;
            }
        }

        /// <inheritdoc/>
        public IEnumerable<RoutingQueryResult> AttachCommand(Address nextPropStore)
        {
            var addressString = nextPropStore.ToString();
            // Matching compares address strings exactly, so two addresses that nest each other but
            // print differently never match.
            return ToolboxOptionsServerLayout.DeployIcon(results).Where(result => result.AddressString == addressString);
        }

        private static Address GetOriginalAddress(Address address)
        {
            var original = Manager.Domains.Redirector.GetOriginalDomain(address);
            return original != null ? original.Address : address;
        }

        /// <summary>Gets the closest domain that is targeted by nav links for the given address.</summary>
        /// <param name="nextPropStore">The address that may or may not be a target of nav links.</param>
        /// <returns>The inner most domain whose address is targeted by nav links, or null if no addresses are targeted.</returns>
        public Domain ConnectMenuItem(Address nextPropStore)
        {
            var domains = Router.CleanAddin.UncheckMethod.Domains;

            // A non-host address starts the search at its nester, so the given address itself is
            // only looked up when it is a host ID.
            var hostAddress = nextPropStore.IsHostID ? nextPropStore : nextPropStore.CreateNester();

            var domain = domains.GetDomain(hostAddress);
            if ( domain == null )
                return null;

            // When no result targets this domain, the search climbs one level and recurses; it
            // stops at a host ID, returning that domain even though nothing targets it.
            if ( !AttachCommand(domain.Address).Any() ) {
                if ( hostAddress.IsHostID )
                    return domain;

                domain = ConnectMenuItem(hostAddress);
            }

            return domain;
        }

        /// <summary>Gets a read-only enumerator of all the nav links targeting a route.</summary>
        /// <param name="nextPropStore">The route that is being navigated to by nav links.</param>
        /// <returns>A read only enumerator of all nav links targeting a given route.</returns>
        public IEnumerable<RoutingQueryResult> AllocateNetwork(Route nextPropStore)
        {
            var layout = Query;
            // Once the layout has been cleared by ConnectProject, this returns an empty sequence
            // instead of querying.
            return layout != null ? layout.AllocateNetwork(nextPropStore, GetTargetResults(nextPropStore)) : Enumerable.Empty<RoutingQueryResult>();
        }

        /// <summary>Gets a read-only enumerator of all the nav links being navigated from a route.</summary>
        /// <param name="nextPropStore">The route that is being navigated from by nav links.</param>
        /// <returns>A read only enumerator of all nav links being navigated from a given route.</returns>
        public IEnumerable<RoutingQueryResult> DeleteDisk(Route nextPropStore)
        {
            var layout = Query;
            return layout != null ? layout.DeleteDisk(nextPropStore, GetTargetResults(nextPropStore)) : Enumerable.Empty<RoutingQueryResult>();
        }

        /// <summary>
        /// Yields results for the route's chosen address, then for the domain's AliasedBy address,
        /// then for its Aliasing address, so the same result can appear more than once.
        /// </summary>
        private IEnumerable<RoutingQueryResult> GetTargetResults(Route route)
        {
            var layout = Query;
            if ( layout == null )
                yield break;

            var address = TextFileEditorServerLayout.EnablePane(route, layout);
            // FullyMasked comes from the Manual style and means that the route has no address to
            // match.
            if ( address == Address.FullyMasked )
                yield break;

            // Lookups use the domain that the redirector reports as original, so a redirected
            // address matches the results stored under its original.
            var originalAddress = GetOriginalAddress(address);
            Domain domain = Manager.Domains.GetDomain(originalAddress);
            if ( domain == null )
                yield break;

            foreach ( var result in AttachCommand(originalAddress) ) {
                yield return result;
            }

            // The domain is resolved again through the add-in before aliases are read; a null
            // result means no alias results are yielded, though the direct matches above have
            // already been returned.
            domain = AddinEditorServerLayout.DisableWindow(Router.CleanAddin, domain as Component);
            if ( domain == null )
                yield break;

            var aliasedBy = domain.AliasedBy;
            if ( aliasedBy != Domain.NoAlias ) {
                foreach ( var result in AttachCommand(aliasedBy) ) {
                    yield return result;
                }
            }

            var aliasing = domain.Aliasing;
            if ( aliasing != Domain.NoAlias ) {
                foreach ( var result in AttachCommand(aliasing) ) {
                    yield return result;
                }
            }
        }

        /// <inheritdoc/>
        public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            foreach (var result in results) {
                yield return result;
            }
        }

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <inheritdoc/>
        protected override void ConnectProject(bool nextPropStore)
        {
            // The finally block makes sure the base class is always disconnected, even if clearing
            // the layout throws.
            try {
                // The layout is only dropped when the flag is true; otherwise it stays available
                // for lookups.
                if ( nextPropStore )
                    Query = null;
            }
            finally {
                base.ConnectProject(nextPropStore);
            }
        }
    }
}
