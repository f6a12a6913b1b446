/*
 * Runs a query once at construction and keeps its results as a fixed array, which it enumerates
 * and searches by address across nesting levels. The query itself stays available to reach the
 * domains manager and to compute updates for a route. For an update, GetRouteResults turns the
 * route into a target address and maps it to its original domain. It then gathers stored results
 * for that address and for the aliases of the domain that ListProcess returns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Represents all nested domains that were hit taking in account previously routed and unrouted domains.
	/// </summary>
    internal sealed class AssistantOptionsMemoryResolver : DisposableObject, IProvidesResultsCache, IEnumerable<RoutingQueryResult>
    {
        /// <summary>
        /// Shared by all instances and incremented under nextIdLock, so ids are unique even when
        /// constructions overlap.
        /// </summary>
        private static ulong nextId = 0;
        private static readonly object nextIdLock = new object();
        /// <summary>
        /// Taken from nextId at construction and exposed through CopyComponentAndJoinDirectory; the
        /// first instance gets 0.
        /// </summary>
        private readonly ulong id;
        private readonly RoutingQueryResult[] results;
        private Query query;

        public AssistantOptionsMemoryResolver(Query query)
        {
            PriroraAssert.Assert(query != null, "query != null");
            lock (nextIdLock)
            {
                this.id = nextId;
                nextId++;
            }

            this.Query = query;
            // The query runs only here and its results are copied, so enumeration and address
            // searches always see this snapshot.
            this.results = query.Run().ToArray();
        }

        public ulong CopyComponentAndJoinDirectory => id;

        private Query Query
        {
            get => query;
            set => query = value;
        }

        /// <summary>
        /// Null once Dispose has cleared the query or when it has no routing context; NetManager
        /// itself is not null-checked.
        /// </summary>
        private DomainsManager Domains => Query?.RoutingContext?.NetManager.Domains;
		 

        /// <summary>
        /// Lazily walks top-level results and the nested results reached through
        /// SafeEnumerableOfNested, keeping those whose Address equals the given one; it reads only
        /// the stored array, so it still works after disposal.
        /// </summary>
        public IEnumerable<RoutingQueryResult> PrintConditionAndJoinDirectory(Address address)
        {
            return
                results
                .DeepTraverseParentToChild(routingQueryResult => routingQueryResult.SafeEnumerableOfNested)
                .Where(routingQueryResult => routingQueryResult.Address == address);
        }

        private Address GetOriginalAddress(Address address)
        {
            DomainsManager domainsManager = Domains;
            // Falls back to the given address when the redirector finds no original domain.
            return domainsManager.Redirector.GetOriginalDomain(address)?.Address ?? address;
        }

		/// <summary>
		/// Gets routed domain by its ID.
		/// </summary>
		/// <param name="id">Domain ID.</param>
		/// <returns>Located domain or null if there is no such domain.</returns>
		public Domain EditWindowAndJoinDirectory(Address id)
        {
            DomainsManager domainsManager = Domains;

            if (domainsManager == null)
                return null;

			// Host ids are looked up as given; any other id is first passed through CreateNester.
			var lookupId = 
					id.IsHostID ? id : id.CreateNester();

			Domain domain = domainsManager.GetDomain(lookupId);

			if (domain == null)
                return null;

			// With no stored result at the domain's address, a host-id lookup returns that domain
			// anyway, while other ids repeat the lookup with lookupId, applying CreateNester
			// again, until a domain with results or a host id is reached.
			if (!PrintConditionAndJoinDirectory(domain.Address).Any()) {

				if (lookupId.IsHostID)
					return domain;

				domain = EditWindowAndJoinDirectory(lookupId);
			  }

            return domain;
        }

        public IEnumerable<RoutingQueryResult> UpdateRoutedDomains(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            Query query = Query;
            // After disposal Query is null, so no update is computed and the result is empty.
            return query == null
                ? Enumerable.Empty<RoutingQueryResult>()
                : query.UpdateRoutedDomains(route,
					GetRouteResults(route));
        }

		public IEnumerable<RoutingQueryResult> UpdateUnroutedDomains(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            Query query = Query;
            return query == null
                ? Enumerable.Empty<RoutingQueryResult>()
                : query.UpdateUnroutedDomains(route,
                    GetRouteResults(route));
        }

        private IEnumerable<RoutingQueryResult> GetRouteResults(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            Query query = Query;
            if (query == null)
                yield break;

            // A None IO style gives FullyMasked, which ends the search; otherwise this is the
            // route end opposite the query's style.
            Address targetId =
                NetworkTypeMemoryResolver.ProcessIcon(route, query);
            if (targetId == Address.FullyMasked)
                yield break;

            DomainsManager domainsManager = Domains;
            if (domainsManager == null)
                yield break;

            // Must come after the null check above, because GetOriginalAddress uses the domains
            // manager without checking it.
            targetId = GetOriginalAddress(targetId);

            Domain domain = domainsManager.GetDomain(targetId);
            if (domain == null)
                yield break;

            foreach (RoutingQueryResult routingQueryResult in
                PrintConditionAndJoinDirectory(targetId))
                yield return routingQueryResult;

            // The domain is replaced by what ListProcess returns; the cast gives null when the
            // domain is not a Component.
            domain = query.RoutingContext == null
                ? null
                : StreamLoaderMemoryResolver.ListProcess(query.RoutingContext, domain as Component);

            if (domain == null)
                yield break;

            // Alias results follow those for the target; an address matching more than one of
            // these is searched again, so its results can be yielded twice.
            Address aliasAddress = domain.AliasedBy;
            if (aliasAddress != Domain.NoAlias)
            {
                targetId = aliasAddress;

                foreach (RoutingQueryResult routingQueryResult in
                    PrintConditionAndJoinDirectory(targetId))
                    yield return routingQueryResult;
            }

            aliasAddress = domain.Aliasing;
            if (aliasAddress != Domain.NoAlias)
            {
                targetId = aliasAddress;

                foreach (RoutingQueryResult routingQueryResult in
                    PrintConditionAndJoinDirectory(targetId))
                    yield return routingQueryResult;
            }
        }

        #region IEnumerable<RoutingQueryResult> implementation

		public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            foreach (RoutingQueryResult routingQueryResult in results)
                yield return routingQueryResult;
        }

		IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();

        #endregion

        #region DisposableObject implementation

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (!canDisposeManagedResources)
                    return;

                // Only the query is released; the results array stays, so enumeration still works
                // after disposal.
                Query = null;

            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion


    }
}
