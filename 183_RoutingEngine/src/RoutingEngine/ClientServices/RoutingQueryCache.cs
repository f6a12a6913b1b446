using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// When invoked in client mode, this class caches results of
    /// a single routing query (<see cref="Query"/>), making it
    /// possible to invoke any update actions any time later.
    /// </summary>
    internal sealed class RoutingQueryCache : IProvidesResultsCache, IEnumerable<RoutingQueryResult>
    {
        private static ulong idSource;
        private static readonly object idSourceLock = new object();
        private RoutingQueryResult[] cachedResults;

        private readonly ulong id;
        private readonly Query query;

        public RoutingQueryCache(Query query)
        {
            PriroraAssert.Assert(query != null, "query != null");

            lock (idSourceLock)
            {
                this.id = idSource;
                idSource++;
            }
            this.query = query;
        }

        public void CacheResults()
        {
            this.cachedResults = this.Query.Run().ToArray();
        }

        public ulong Id => this.id;
        private Query Query => this.query;

        private DomainsManager Manager => this.Query?.RoutingContext?.NetManager.Domains;

        public RoutingQueryResult FindUsingExtendedTree(Address address)
        {
            IEnumerable<RoutingQueryResult> FindDepthFirst(RoutingQueryResult queryResult)
            {
                if (queryResult.Address.IsFullyMasked && queryResult.HasAnyNested)
                {
                    foreach (var nested in queryResult.Nested)
                        yield return nested;
                }
                else
                    yield return queryResult;
            }

            var ongoing = this.cachedResults.SelectMany(FindDepthFirst).ToList();
            while (ongoing?.Count > 0)
            {
                var ongoingReadonly = ongoing;
                for (var i = 0; i < ongoing.Count; i++)
                {
                    var result = ongoing[i];
                    if (result.Address.Equals(address))
                        return result;

                    if (!result.Address.Nests(address))
                        continue;

                    ongoing = result.Nested;
                    break;
                }

                // Have no luck.
                if (ongoingReadonly == ongoing)
                    break;
            }

            return null;
        }

        private Address OriginalAddress(Address address)
        {
            return this.Manager.Redirector.GetOriginalDomain(address)?.Address ?? address;
        }

        /// <summary>
        /// Find a query result that relates to a <paramref name="route"/>.
        /// </summary>
        public IEnumerable<RoutingQueryResult> UpdateRoutedDomains(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            return this.Query == null ? Enumerable.Empty<RoutingQueryResult>() : this.Query.UpdateRoutedDomains(route, MatchDomain(route));
        }

        /// <summary>
        /// Find a query result that relates to an <paramref name="route"/>, as applied
        /// when the routing request came back.
        /// </summary>
        public IEnumerable<RoutingQueryResult> UpdateUnroutedDomains(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            return this.Query == null ? Enumerable.Empty<RoutingQueryResult>() : this.Query.UpdateUnroutedDomains(route, MatchDomain(route));
        }

        private IEnumerable<RoutingQueryResult> MatchDomain(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            var query = Query;
            if (query == null)
                yield break;

            var affectedAddress = route.AffectedAddress(query);
            if (affectedAddress == Address.FullyMasked)
                yield break;

            var manager = Manager;

            if (manager == null)
                yield break;

            var originalAddress = OriginalAddress(affectedAddress);

            var dispatchedDomain = manager.GetDomain(originalAddress);

            if (dispatchedDomain == null)
                yield break;

            var result = FindUsingExtendedTree(originalAddress);
            if (result != null)
                yield return result;

            var governingDomain = query.RoutingContext
                ?.GetGoverningDomain(dispatchedDomain as Component);

            if (governingDomain == null)
                yield break;

            var dialedByRealAddress = governingDomain.AliasedBy;
            if (dialedByRealAddress != Domain.NoAlias && FindUsingExtendedTree(dialedByRealAddress) is { } dialedByRealResult)
                yield return dialedByRealResult;

            var dialedByAliasAddress = governingDomain.Aliasing;
            if (dialedByAliasAddress != Domain.NoAlias && FindUsingExtendedTree(dialedByAliasAddress) is { } dialedByAliasResult)
                yield return dialedByAliasResult;
        }

        public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            foreach (var result in this.cachedResults)
                yield return result;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
