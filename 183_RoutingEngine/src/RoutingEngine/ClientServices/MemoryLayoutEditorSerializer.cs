using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Keeps the results of one query, built by ViewServer, and a lookup by address filled from
    /// them on a background thread.
    /// </summary>
    sealed class MemoryLayoutEditorSerializer : IProvidesResultsCache, IEnumerable<RoutingQueryResult>
    {
        public void ViewServer()
        {
            // Wait for any earlier flattening so it can neither signal nor fill _children after the
            // reset.
            _flattenTask?.ContinueWith(_ => { }).Wait();
            // Reset first so lookups made during a rerun block until the new lookup is built, not
            // read the old one.
            _dataReady.Reset();

            Collection = TreeNodeConverterEditorSerializer.GenerateAssembly<RoutingQueryResult>(Query.Run());
            // Returns at its first await, so ViewServer does not wait for flattening; lookups wait
            // on _dataReady instead.
            FlattenInBackground();
        }

        /// <summary>
        /// Async void: an exception thrown by FlattenResults leaves no lookup (_children is null,
        /// which lookups report), and _dataReady is still set.
        /// </summary>
        private async void FlattenInBackground()
        {
            var task = System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    FlattenResults();
                }
                catch (Exception)
                {
                    _children = null;
                }
                // Set only after FlattenResults has finished assigning _children, so waiters see a
                // complete dictionary.
                _dataReady.Set();
            });
            _flattenTask = task;
            await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Recurses through every level of nesting; an address seen twice keeps the result met
        /// last.
        /// </summary>
        private void AddNestedResults(IEnumerable<RoutingQueryResult> results)
        {
            foreach (var child in results)
            {
                _children[child.Address] = child;
                if (child.Nested.Count > 0)
                {
                    AddNestedResults(child.Nested);
                }
            }
        }

        #region Properties

        public ulong Id => _Id;

        private Query Query => _query;

        private DomainsManager Domains => NetManager.Instance.Domains;

        #endregion

        #region IProvidesQueryResults  Members

        /// <summary>
        /// Blocks until the first flattening has finished; before ViewServer has run at least once
        /// this waits with no end.
        /// </summary>
        public RoutingQueryResult AllocateEditor(Address address)
        {
            _dataReady.WaitOne();

            // Returns null rather than throwing when the lookup is missing, after the assertion
            // has reported it.
            if (_children == null)
            {
                PriroraAssert.Fail("Flattened results are not ready.");
                return null;
            }

            return _children.TryGetValue(address, out var child) ? child : null;
        }

        #endregion

        #region Result flattening

        /// <summary>
        /// A fully masked address with nested results stands for its nested results, so only those
        /// are returned, one level deep.
        /// </summary>
        private static IEnumerable<RoutingQueryResult> Flatten(RoutingQueryResult result)
        {
            if (result.Address.IsFullyMasked && result.HasAnyNested)
            {
                foreach (var child in result.Nested)
                {
                    yield return child;
                }
            }
            else
            {
                yield return result;
            }
        }

        #endregion

        #region IRoutesService Members

        /// <summary>
        ///     Returns the address of the original domain that the given address is redirected from, or the address itself.
        /// </summary>
        /// <param name="address">the address to normalize</param>
        /// <returns>the normalized address</returns>
        private Address NormalizeAddress(Address address)
        {
            return Domains.Redirector.GetOriginalDomain(address)?.Address ?? address;
        }

        /// <summary>
        ///     Returns the results updated for a route to the subject domain, or none if the route does not match that domain.
        /// </summary>
        /// <param name="route">the route that was added</param>
        /// <param name="subjectDomain">the subject domain</param>
        /// <returns>an enumerable collection of RoutesQueryResults matching this item's query</returns>
        public IEnumerable<RoutingQueryResult> UpdateResultsForSubjectRoute(Route route, Domain subjectDomain)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // Only routes that match the subject domain are passed on; the non-subject method uses
            // the opposite test, so each route is handled by exactly one of the two.
            return !route.ReplaceBuilder(subjectDomain) || Query == null
                ? new RoutingQueryResult[0]
                : Query.UpdateDomainsRoutedToSubject(route, this.FlattenSubjectResults(route), subjectDomain);
        }

        /// <summary>
        ///     Returns the results updated for a route that does not match the subject domain, or none if it matches.
        /// </summary>
        /// <param name="route">the route that was added</param>
        /// <param name="subjectDomain">the subject domain</param>
        /// <returns>an enumerable collection of RoutesQueryResults matching this item's query</returns>
        public IEnumerable<RoutingQueryResult> UpdateResultsForNonSubjectRoute(Route route, Domain subjectDomain)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // Mirror of UpdateResultsForSubjectRoute: a route that matches the subject domain
            // yields nothing here.
            return route.ReplaceBuilder(subjectDomain) || Query == null
                ? new RoutingQueryResult[0]
                : Query.UpdateDomainsRoutedToNonSubjectDomain(route, this.FlattenSubjectResults(route),
                    subjectDomain);
        }

        /// <summary>
        ///     Returns the results updated for a route removed from the subject domain, or none if the route does not match that domain.
        /// </summary>
        /// <param name="route">the route that was removed</param>
        /// <param name="subjectDomain">the subject domain</param>
        /// <returns>an enumerable collection of RoutesQueryResults matching this item's query</returns>
        public IEnumerable<RoutingQueryResult> UpdateDomainsUnroutedFromSubject(Route route, Domain subjectDomain)
        {
            PriroraAssert.Assert(route != null, "route != null");

            return !route.ReplaceBuilder(subjectDomain) || Query == null
                ? new RoutingQueryResult[0]
                : Query.UpdateDomainsUnroutedFromSubject(route, this.FlattenSubjectResults(route), subjectDomain);
        }

        /// <summary>
        ///     Returns the results updated for a removed route that does not match the subject domain, or none if it matches.
        /// </summary>
        /// <param name="route">the route that was removed</param>
        /// <param name="subjectDomain">the subject domain</param>
        /// <returns>an enumerable collection of RoutesQueryResults matching this item's query</returns>
        public IEnumerable<RoutingQueryResult> UpdateDomainsUnroutedFromNonSubject(Route route, Domain subjectDomain)
        {
            PriroraAssert.Assert(route != null, "route != null");

            return route.ReplaceBuilder(subjectDomain) || Query == null
                ? new RoutingQueryResult[0]
                : Query.UpdateDomainsUnroutedFromNonSubject(route, this.FlattenSubjectResults(route), subjectDomain);
        }

        #endregion

        #region Remote results manipulation

        /// <summary>
        /// Lazy iterator: nothing, including the blocking lookups, runs until the caller enumerates
        /// it. It yields at most three results: the subject domain, the domain aliasing it, and the
        /// domain it aliases.
        /// </summary>
        private IEnumerable<RoutingQueryResult> FlattenSubjectResults(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            Query workingQuery = Query;
            if (workingQuery == null)
            {
                yield break;
            }

            Address subjectAddress = route.ChangeProcess(workingQuery);
            // A query with an Any subject style gives a fully masked address, which names no
            // single domain, so nothing is yielded.
            if (subjectAddress == Address.FullyMasked)
            {
                yield break;
            }

            // The lookup is keyed by the original domain's address, so a redirected address is
            // mapped back first.
            Address normalizedAddress = this.NormalizeAddress(subjectAddress);
            DomainsManager domainsManager = Domains;
            if (domainsManager == null)
            {
                yield break;
            }

            Domain subjectDomain = domainsManager.GetDomain(normalizedAddress);
            if (subjectDomain == null)
            {
                yield break;
            }

            // Result of the subject domain itself
            RoutingQueryResult subjectResult = this.AllocateEditor(normalizedAddress);
            if (subjectResult != null)
            {
                yield return subjectResult;
            }

            // Result of the domain that aliases the redirected domain
            Router router = workingQuery.Router;
            Domain workingSource = router == null ? null : ActionContextEditorSerializer.DisconnectPage(router, subjectDomain as Component);
            if (workingSource == null)
            {
                yield break;
            }

            // The alias results are looked up through the source found from the router, not
            // through the subject domain itself.
            Address aliasedAddress = workingSource.AliasedBy;
            if (aliasedAddress != Domain.NoAlias)
            {
                RoutingQueryResult routingQueryResult = this.AllocateEditor(aliasedAddress);
                if (routingQueryResult != null)
                {
                    yield return routingQueryResult;
                }
            }

            // Result of the domain that the redirected domain aliases
            Address aliasedWorkingAddress = workingSource.Aliasing;
            if (aliasedWorkingAddress != Domain.NoAlias)
            {
                RoutingQueryResult aliasedResult = this.AllocateEditor(aliasedWorkingAddress);
                if (aliasedResult != null)
                {
                    yield return aliasedResult;
                }
            }
        }

        #endregion

        #region IEnumerable<RoutesQueryResult> Members

        public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            // Throws if ViewServer has not yet filled Collection.
            foreach (RoutingQueryResult rqrValue in Collection)
            {
                yield return rqrValue;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region Flattening

        /// <summary>
        /// Top-level results are stored directly; each nested result is keyed too, along with the
        /// nested results below it.
        /// </summary>
        private void FlattenResults ()
        {
            // Capacity from the top level only; the dictionary grows as nested results are added.
            _children = new Dictionary<Address, RoutingQueryResult>(Collection.Length);
            foreach (var result in Collection)
            {
                _children[result.Address] = result;
                if (result.Nested != null)
                {
                    foreach (var nestedResult in result.Nested)
                    {
                        _children[nestedResult.Address] = nestedResult;
                        this.AddNestedResults(nestedResult.Nested);
                    }
                }
            }
        }

        private RoutingQueryResult[] Collection;
        private Dictionary <Address, RoutingQueryResult > _children;
        private readonly ManualResetEvent                 _dataReady = new ManualResetEvent(false);
        private System.Threading.Tasks.Task _flattenTask;

        #endregion

        #region Fields

        /// <summary>
        ///     A counter for the IDs of queries.
        /// </summary>
        private static ulong _idCounter;

        #endregion

        #region Fields

        /// <summary>
        ///     A unique identifier for this query.
        /// </summary>
        private readonly ulong _Id;

        private readonly Query _query;

        #endregion

        #region Constructors

        public MemoryLayoutEditorSerializer(Query query)
        {
            PriroraAssert.Assert(query != null, "query != null");

            // Not thread-safe: two instances built at the same time can get the same Id.
            this._Id = _idCounter;
            _idCounter++;

            this._query = query;
        }

        #endregion
    }

    internal static class ActivityDesignerEditorSerializer
    {
        /// <summary>
        /// Picks the route end that the query's subjects are keyed on; Any gives
        /// Address.FullyMasked, meaning no single end.
        /// </summary>
        public static Address ChangeProcess(this Route value, Query query)
        {
            switch (query.Subjects.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.Any:
                    return Address.FullyMasked;
                case RoutingAssignerArgs.IoStyle.Destination:
                    return value.Destination.Address;
                case RoutingAssignerArgs.IoStyle.Source:
                    return value.Source.Address;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// True when the subject address equals or nests the normalized far end of the route. An
        /// aliasing domain is compared through the address it aliases, and Any never matches.
        /// </summary>
        public static bool ReplaceBuilder(this Route value, Domain domain)
        {
            var subjectAddress = domain.Aliasing != Domain.NoAlias ? domain.Aliasing : domain.Address;

            Address normalizedSourceAddress;

            switch (subjectAddress.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.Any:
                    return false;
                case RoutingAssignerArgs.IoStyle.Destination:
                    // A destination subject compares against the route's source, after mapping a
                    // redirected address back to its original domain.
                    normalizedSourceAddress = NetManager.Instance.Domains.Redirector.GetOriginalDomain(value.Source.Address)?.Address ?? value.Source.Address;
                    break;
                case RoutingAssignerArgs.IoStyle.Source:
                    normalizedSourceAddress = NetManager.Instance.Domains.Redirector.GetOriginalDomain(value.Destination.Address)?.Address ?? value.Destination.Address;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return subjectAddress.EqualsOrNests(normalizedSourceAddress);
        }
    }
}
