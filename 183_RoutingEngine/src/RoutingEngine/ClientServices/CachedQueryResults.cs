/*
 * Runs a routing query once and keeps its results as an array that can be enumerated, searched by
 * address through nested results, and used to pick the cached result that a route change touches.
 * Execute must run before FindResult or any enumeration, since both read the array it fills.
 * FindDomain and GetAffectedResults resolve domains through the query's routing context and test
 * each candidate with FindResult. UpdateRoutedDomains and UpdateUnroutedDomains hand the route and
 * a lazily computed sequence of affected results back to the query, so that lookup waits until the
 * sequence is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace RoutingEngine.ClientServices
{
    internal sealed class CachedQueryResults : IProvidesResultsCache, System.Collections.Generic.IEnumerable<PRIRORA.Routing.Remote.Querying.RoutingQueryResult>
    {
        private static ulong nextId;
        private static readonly object nextIdLock = new object();
        /// <summary>
        /// Null until Execute runs; Execute assigns a whole new array instead of editing this one,
        /// which the snapshot taken in GetEnumerator relies on.
        /// </summary>
        private PRIRORA.Routing.Remote.Querying.RoutingQueryResult[] cachedResults;
        private readonly ulong id;
        private readonly PRIRORA.RoutingEngine.ClientServices.Querying.Query query;

        public CachedQueryResults(PRIRORA.RoutingEngine.ClientServices.Querying.Query query)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(query != null, "query != null");

            // The id counter is static and guarded by a lock, so caches built on several threads
            // get distinct ids; a wrap past ulong.MaxValue restarts at zero.
            lock (nextIdLock)
            {
                this.id = nextId;
                nextId = nextId + 1;
            }
            this.query = query;
        }

        public void Execute()
        {
            this.cachedResults = System.Linq.Enumerable.ToArray<PRIRORA.Routing.Remote.Querying.RoutingQueryResult>(this.Query.Run());
        }

        public ulong Id { get { return this.id; } }
        private PRIRORA.RoutingEngine.ClientServices.Querying.Query Query { get { return this.query; } }
        /// <summary>
        /// Null when the query or its routing context is null; NetManager itself is not
        /// null-checked.
        /// </summary>
        private PRIRORA.SolraLor.Domains.DomainsManager Domains { get { return Query?.RoutingContext?.NetManager.Domains; } }

        public PRIRORA.Routing.Remote.Querying.RoutingQueryResult FindResult(PRIRORA.SolraLor.Address address)
        {
            // Copies the cached results into a list; ToList throws on a null source, so this fails
            // if Execute has not run.
            var results = System.Linq.Enumerable.ToList<PRIRORA.Routing.Remote.Querying.RoutingQueryResult>(this.cachedResults);

            // Each pass scans one level: an exact address match returns at once, while the first
            // entry whose address nests the target makes its Nested list the next level. For
            // example, with top level [A, B] where only B nests the address, the second pass scans
            // B.Nested. A null or empty Nested list ends the loop.
            while (results?.Count > 0)
            {
                // Need to capture a reference to the original collection since 'results' may
                // end up holding an entirely new collection of 'RoutingQueryResult's.
                var original = results;

                // Attempt to find a respresative with a matching address. If no match is found, try
                // again with the 'Nested' members of partial matches.
                for (var i = 0; i < results.Count; ++i)
                {
                    var result = results[i];

                    if (result.Address.Equals(address)) { return result; }
                    if (result.Address.Nests(address)) { results = result.Nested; break; }
                }

                // If the two collections are referential equals, 'results' has not been altered and
                // no match was found.
                if (results == original) break;
            }

            return null;
        }

        private PRIRORA.SolraLor.Address GetOriginalAddress(PRIRORA.SolraLor.Address address)
        {
            // Falls back to the given address when there are no domains or the redirector reports
            // no original domain.
            return this.Domains?.Redirector.GetOriginalDomain(address)?.Address ?? address;
        }

        public PRIRORA.SolraLor.Domains.Domain FindDomain(PRIRORA.SolraLor.Address address)
        {
            var domains = this.Domains;
            if (domains == null) return null;

            // Non-host addresses are looked up through their nester. When that domain has no
            // cached result, a host-ID lookup still returns it; otherwise the search repeats with
            // the lookup, which takes its own nester in turn. This walks outward until a domain
            // with a cached result, a host ID, or a missing domain stops it.
            var lookup = address.IsHostID ? address : address.CreateNester();
            var domain = domains.GetDomain(lookup);
            if (domain == null) return null;

            if (this.FindResult(domain.Address) == null)
            {
                if (lookup.IsHostID) return domain;
                domain = this.FindDomain(lookup);
            }

            return domain;
        }

        public System.Collections.Generic.IEnumerable<PRIRORA.Routing.Remote.Querying.RoutingQueryResult> UpdateRoutedDomains(PRIRORA.RoutingEngine.Route route)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(route != null, "route != null");

            var query = this.Query;
            if (query == null)
                return System.Linq.Enumerable.Empty<PRIRORA.Routing.Remote.Querying.RoutingQueryResult>();

            // GetAffectedResults is an iterator, so it runs only when the query enumerates the
            // sequence passed here.
            return query.UpdateRoutedDomains(route, this.GetAffectedResults(route));
        }

        public System.Collections.Generic.IEnumerable<PRIRORA.Routing.Remote.Querying.RoutingQueryResult> UpdateUnroutedDomains(PRIRORA.RoutingEngine.Route route)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(route != null, "route != null");

            var query = this.Query;
            if (query == null)
                return System.Linq.Enumerable.Empty<PRIRORA.Routing.Remote.Querying.RoutingQueryResult>();

            return query.UpdateUnroutedDomains(route, this.GetAffectedResults(route));
        }

        /// <summary>
        /// Yields at most one result. It first tries the original queried address, then the
        /// aliased-by address and then the aliasing address of the domain that GenerateToolbar
        /// returns. Because this is an iterator, even the assertion below runs only on the first
        /// MoveNext.
        /// </summary>
        private System.Collections.Generic.IEnumerable<PRIRORA.Routing.Remote.Querying.RoutingQueryResult> GetAffectedResults(PRIRORA.RoutingEngine.Route route)
        {
            // If the given route have any special addresses the original destination for proper
            // handling.
            PRIRORA.UtilsLib.PriroraAssert.Assert(route != null, "route != null");

            var query = this.Query;
            if (query == null) yield break;

            var queriedAddress = route.GetQueriedAddress(query);
            // Handling for non-unicast routes
            if (queriedAddress == PRIRORA.SolraLor.Address.FullyMasked) yield break;

            var originalAddress = this.GetOriginalAddress(queriedAddress);
            var domains = this.Domains;
            if (domains == null) yield break;

            var domain = domains.GetDomain(originalAddress);
            if (domain == null) yield break;

            var match = this.FindResult(originalAddress);

            // If our matches list contain the destination, we are done here.
            if (match != null)
            {
                yield return match; yield break;
            }

            // The 'as' cast passes null when the domain is not a Component.
            domain = query.RoutingContext == null ? null : LineListConditionSet.GenerateToolbar(query.RoutingContext, domain as PRIRORA.SolraLor.Domains.Component);
            if (domain == null) yield break;

            var aliasedBy = domain.AliasedBy;
            if (aliasedBy != PRIRORA.SolraLor.Domains.Domain.NoAlias)
            {
                var aliasedByMatch = this.FindResult(aliasedBy);

                if (aliasedByMatch != null)
                {
                    yield return aliasedByMatch;
                    yield break;
                }
            }

            var aliasing = domain.Aliasing;
            if (aliasing != PRIRORA.SolraLor.Domains.Domain.NoAlias)
            {
                var aliasingMatch = this.FindResult(aliasing);

                if (aliasingMatch != null)
                {
                    yield return aliasingMatch;
                    yield break;
                }
            }
        }

        /// <summary>
        /// Throws if Execute has not run. Because Execute replaces the array, an enumeration
        /// already in progress keeps yielding the results it started with.
        /// </summary>
        public System.Collections.Generic.IEnumerator<PRIRORA.Routing.Remote.Querying.RoutingQueryResult> GetEnumerator()
        {
            // Copying the array to a local variable to ensure unmodified results during
            // moderator based operation.
            var snapshot = this.cachedResults;

            for (var index = 0; index < snapshot.Length; ++index)
            {
                var result = snapshot[index];
                yield return result;
            }

            snapshot = null;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
