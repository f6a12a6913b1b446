/*
 * Holds the results of one query run and answers address lookups and route-change updates against
 * them. The constructor gives each instance a distinct id; DetachPackage runs the query, stores
 * the top-level results and starts building, on a worker thread, a map from address to result that
 * also covers nested results. RemoveTeltanex blocks on an event until that map is built, so
 * lookups must follow a DetachPackage call. The four update methods use ReplaceDomain to decide
 * whether to forward to the query's matching update method, passing the results that
 * GetDirectResults finds for the route's relevant domain and its aliases.
 */
namespace RoutingEngine.ClientServices {
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.UtilsLib;

    internal sealed class PageTokenDirectoryManager : IProvidesResultsCache, IEnumerable<RoutingQueryResult> {
        /// <summary>
        /// Shared across instances and incremented under a lock, so instances created on several
        /// threads at once get distinct ids.
        /// </summary>
        private static ulong nextId;

        /// <summary>
        /// Guards the read and increment of nextId as one step.
        /// </summary>
        private static readonly object nextIdLock = new object();

        /// <summary>
        /// Top-level results of the latest DetachPackage call; enumeration yields only these.
        /// </summary>
        private RoutingQueryResult[] results;

        /// <summary>
        /// Stays unset until a flattening finishes, and is null after a flattening that threw; when
        /// two results share an address, the one stored last wins.
        /// </summary>
        private Dictionary<Address, RoutingQueryResult> flattenedResults;

        private readonly ulong id;

        private readonly Query query;

        /// <summary>
        /// Starts unset, so a lookup made before the first flattening has finished waits rather
        /// than reading an unset map.
        /// </summary>
        private readonly ManualResetEvent flattenedReady = new ManualResetEvent(false);

        public PageTokenDirectoryManager(Query queryT) {
            PriroraAssert.Assert(queryT != null, "query != null");

            // The first instance gets id 0, the next 1, and so on.
            lock (PageTokenDirectoryManager.nextIdLock) {
                this.id = PageTokenDirectoryManager.nextId;
                PageTokenDirectoryManager.nextId++;
            }
            this.query = queryT;
        }

        public void DetachPackage() {
            // Reset before the query runs, so lookups that arrive during a rebuild wait for the
            // new map instead of reading the previous one.
            this.flattenedReady.Reset();

            this.results = MemoryQueueDirectoryManager.BatchBuildServer<RoutingQueryResult>(this.Query.Run());
            // Returns at once; the map is filled on the thread pool and the event marks its
            // completion.
            this.FlattenResultsAsync();
        }

        /// <summary>
        /// Runs the flattening off the calling thread; the event is set once flattening has ended,
        /// which makes the map, or its absence after a failure, visible to any waiting thread.
        /// </summary>
        private async void FlattenResultsAsync() {
            try {
                // ConfigureAwait(false) lets the catch and finally run on a pool thread instead of
                // returning to the caller's context.
                await Task.Run(() => this.FlattenResults()).ConfigureAwait(false);
            } catch {
                // Any exception is swallowed here; waiting lookups then see a null map and return
                // null.
                this.flattenedResults = null;
            } finally {
                this.flattenedReady.Set();
            }
        }

        /// <summary>
        /// Depth first, each result is stored before its descendants, so at any depth a later
        /// duplicate address replaces an earlier one.
        /// </summary>
        private void FlattenNested(IEnumerable<RoutingQueryResult> queryR) {
            foreach (RoutingQueryResult result in queryR) {
                this.flattenedResults[result.Address] = result;

                if (result.Nested.Count > 0) {
                    this.FlattenNested(result.Nested);
                }
            }
        }

        public ulong Id => this.id;

        private Query Query => this.query;

        private DomainsManager Domains => NetManager.Instance.Domains;

        /// <summary>
        /// Blocks until flattening finishes; if flattening throws, the map is absent and the lookup
        /// returns null.
        /// </summary>
        public RoutingQueryResult RemoveTeltanex(Address domainAddress) {
            this.flattenedReady.WaitOne();

            // Reached only after a flattening failure, since the event is set only once flattening
            // has ended.
            if (this.flattenedResults == null) {
                PriroraAssert.Fail("Flattened results are not ready.");

                return null;
            }

            // An address that is not in the map gives null rather than an exception.
            return this.flattenedResults.TryGetValue(domainAddress, out RoutingQueryResult result) ? result : null;
        }

        /// <summary>
        /// A fully masked result with nested results is replaced by its direct children; any other
        /// result is yielded alone, so a masked result with three children yields those three and
        /// not itself.
        /// </summary>
        private static IEnumerable<RoutingQueryResult> ExpandMasked(RoutingQueryResult route) {
            if (!route.Address.IsFullyMasked || !route.HasAnyNested) {
                yield return route;

                yield break;
            }

            foreach (RoutingQueryResult nested in route.Nested) {
                yield return nested;
            }
        }

        /// <summary>
        /// Maps a redirected domain back to its original; when the redirector finds no original,
        /// the address is returned unchanged.
        /// </summary>
        private Address GetOriginalDomainAddress(Address domainAddress) =>
            this.Domains.Redirector.GetOriginalDomain(domainAddress)?.Address ?? domainAddress;

        /// <summary>
        /// Forwards to the query only when ReplaceDomain is true and otherwise returns an empty
        /// array; the non-subject variant below forwards in the opposite case.
        /// </summary>
        public IEnumerable<RoutingQueryResult> UpdateResultsForSubjectRoute(
            Route route,
            Domain subjectDomain) {
            PriroraAssert.Assert(route != null, "route != null");

            return !route.ReplaceDomain(subjectDomain)
                       ? new RoutingQueryResult[0]
                       : this.Query == null
                           ? new RoutingQueryResult[0]
                           : this.Query.UpdateDomainsRoutedToSubject(
                                 route,
                                 this.GetDirectResults(route),
                                 subjectDomain);
        }

        /// <summary>
        /// Forwards only when ReplaceDomain is false, the mirror of UpdateResultsForSubjectRoute.
        /// </summary>
        public IEnumerable<RoutingQueryResult> UpdateResultsForNonSubjectRoute(
            Route route,
            Domain subjectDomain) {
            PriroraAssert.Assert(route != null, "route != null");

            return route.ReplaceDomain(subjectDomain)
                       ? new RoutingQueryResult[0]
                       : this.Query == null
                           ? new RoutingQueryResult[0]
                           : this.Query.UpdateDomainsRoutedToNonSubjectDomain(
                                 route,
                                 this.GetDirectResults(route),
                                 subjectDomain);
        }

        /// <summary>
        /// Same condition as UpdateResultsForSubjectRoute, but forwards to the query's
        /// unrouted-from-subject update.
        /// </summary>
        public IEnumerable<RoutingQueryResult> UpdateDomainsUnroutedFromSubject(
            Route route,
            Domain subjectDomain) {
            PriroraAssert.Assert(route != null, "route != null");

            return !route.ReplaceDomain(subjectDomain)
                       ? new RoutingQueryResult[0]
                       : this.Query == null
                           ? new RoutingQueryResult[0]
                           : this.Query.UpdateDomainsUnroutedFromSubject(
                                 route,
                                 this.GetDirectResults(route),
                                 subjectDomain);
        }

        /// <summary>
        /// Same condition as UpdateResultsForNonSubjectRoute, but forwards to the query's
        /// unrouted-from-non-subject update.
        /// </summary>
        public IEnumerable<RoutingQueryResult> UpdateDomainsUnroutedFromNonSubject(
            Route route,
            Domain subjectDomain) {
            PriroraAssert.Assert(route != null, "route != null");

            return route.ReplaceDomain(subjectDomain)
                       ? new RoutingQueryResult[0]
                       : this.Query == null
                           ? new RoutingQueryResult[0]
                           : this.Query.UpdateDomainsUnroutedFromNonSubject(
                                 route,
                                 this.GetDirectResults(route),
                                 subjectDomain);
        }

        /// <summary>
        /// Lazily yields up to three results: the one for the original domain, then those for the
        /// domain's AliasedBy and Aliasing addresses. Any missing step ends the sequence early, and
        /// each lookup, which may block on the flattening, runs only when the caller enumerates
        /// that far.
        /// </summary>
        private IEnumerable<RoutingQueryResult> GetDirectResults(Route route) {
            PriroraAssert.Assert(route != null, "route != null");

            Query currentQuery = this.Query;
            if (currentQuery == null) {
                yield break;
            }

            Address domainAddress = route.AttachComponent(currentQuery);
            // AttachComponent returns FullyMasked for an uninitialized IO style, which means there
            // is no address to look up.
            if (domainAddress == Address.FullyMasked) {
                yield break;
            }

            DomainsManager domains = this.Domains;
            if (domains == null) {
                yield break;
            }

            Address originalDomainAddress = this.GetOriginalDomainAddress(domainAddress);

            Domain domain = domains.GetDomain(originalDomainAddress);
            if (domain == null) {
                yield break;
            }

            // Looked up under the original address, so a redirected domain finds the result stored
            // for its original.
            RoutingQueryResult directResult = this.RemoveTeltanex(originalDomainAddress);
            if (directResult != null) {
                yield return directResult;
            }

            Router router = currentQuery.Router;
            Domain aliasGeneratingDomain = router == null
                ? null
                : ClientResolverDirectoryManager.SaveReference(router, domain as Component);
            if (aliasGeneratingDomain == null) {
                yield break;
            }

            Address aliasDomainAddress = aliasGeneratingDomain.AliasedBy;
            // The NoAlias value skips the lookup; a missing entry is skipped without ending the
            // sequence.
            if (aliasDomainAddress != Domain.NoAlias
                && this.RemoveTeltanex(aliasDomainAddress) is RoutingQueryResult
                       aliasingAddressDirectResult) {
                yield return aliasingAddressDirectResult;
            }

            Address aliasedDomainAddress = aliasGeneratingDomain.Aliasing;
            if (aliasedDomainAddress != Domain.NoAlias
                && this.RemoveTeltanex(aliasedDomainAddress) is RoutingQueryResult
                       aliasedAddressDirectResult) {
                yield return aliasedAddressDirectResult;
            }
        }

        /// <summary>
        /// Yields only top-level results, not nested ones, and needs DetachPackage to have stored
        /// them first.
        /// </summary>
        public IEnumerator<RoutingQueryResult> GetEnumerator() {
            foreach (RoutingQueryResult result in this.results) {
                yield return result;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Top-level results and every level nested under them are stored, each under its own
        /// address.
        /// </summary>
        private void FlattenResults() {
            // Capacity matches the top-level count; the dictionary grows as nested results are
            // added.
            this.flattenedResults = new Dictionary<Address, RoutingQueryResult>(this.results.Length);
            foreach (RoutingQueryResult result in this.results) {
                this.flattenedResults[result.Address] = result;

                // The first nested level is stored here and deeper levels through FlattenNested.
                if (result.Nested != null) {
                    foreach (RoutingQueryResult pair in result.Nested) {
                        this.flattenedResults[pair.Address] = pair;
                        this.FlattenNested(pair.Nested);
                    }
                }
            }
        }
    }
}
