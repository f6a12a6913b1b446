/*
 * Caches the results of a routing query and finds, for a given address or route, the cached
 * results and domains that relate to it. An editor is built around a Query and takes a
 * process-wide Id. JoinCondition runs the query and stores the results as a tree, since each
 * result can hold nested results. Lookups walk that tree from the top level down.
 * UpdateRoutedDomains and UpdateUnroutedDomains hand the query a lazy set of related results for a
 * route. Extension methods pick which route endpoint matters for a given IO style.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Holds the results of a query and looks up domains against them.
    /// </summary>
    /// <seealso cref="PRIRORA.RoutingEngine.ClientServices.Querying.IProvidesResultsCache" />
    /// <seealso cref="System.Collections.Generic.IEnumerable{RoutingQueryResult}" />
    internal sealed class XmlFileProviderDatabaseEditor :
        IProvidesResultsCache,
        IEnumerable<RoutingQueryResult>
    {
        private static ulong _nextId;
        private static readonly object _nextIdLock = new object();

        /// <summary>
        /// Stays null until JoinCondition runs, so JoinCondition must be called before
        /// DisconnectStub, ExtractBuilder, the route updates or enumeration.
        /// </summary>
        private RoutingQueryResult[] _results;
        private readonly ulong _id;
        private readonly Query _query;

        public XmlFileProviderDatabaseEditor(Query query)
        {
            PriroraAssert.Assert(query != null, "query != null");

            // Ids come from a static counter under a lock, so editors built on several threads at
            // once get distinct Ids.
            lock (_nextIdLock)
            {
                _id = _nextId;
                _nextId++;
            }
            _query = query;
        }

        /// <summary>
        /// Runs the query again on each call and replaces the whole cached array, so results taken
        /// earlier stay as they were.
        /// </summary>
        public void JoinCondition()
        {
            _results = Query.Run().ToArray();
        }

        public ulong Id => _id;
        private Query Query => _query;
        /// <summary>
        /// Yields null when the routing context is missing, and the callers below check for that.
        /// </summary>
        private DomainsManager Domains => Query?.RoutingContext?.NetManager.Domains;

        /// <summary>
        /// Finds the cached result for the given address.
        /// </summary>
        /// <param name="address">The address to look up.</param>
        /// <returns>The result for the address, or null if there is none.</returns>
        public RoutingQueryResult DisconnectStub(Address address)
        {
            // Walks down the result tree one level per pass. At each level it returns an exact
            // address match, or moves into the Nested list of the first result whose address nests
            // the target. If no result at a level matches or nests the target, the results list is
            // unchanged, so the loop stops and null is returned. A null or empty Nested list also
            // ends the loop.
            var results = _results.ToList();
            while (results?.Count > 0)
            {
                var previous = results;
                for (var index = 0; index < results.Count; index++)
                {
                    var result = results[index];
                    if (result.Address.Equals(address))
                    {
                        return result;
                    }

                    if (result.Address.Nests(address))
                    {
                        results = result.Nested;
                        break;
                    }
                }

                if (results == previous)
                {
                    break;
                }
            }

            return null;
        }

        private Address GetOriginalAddress(Address address)
        {
            // Uses the redirector's original domain when there is one, and otherwise keeps the
            // address as given.
            return Domains.Redirector.GetOriginalDomain(address)?.Address ?? address;
        }

        public Domain ExtractBuilder(Address address)
        {
            var domains = Domains;
            if (domains == null)
            {
                return null;
            }

            // An address that is not a host ID is first replaced by its CreateNester result before
            // the domain lookup.
            var lookupAddress = address.IsHostID ? address : address.CreateNester();
            var domain = domains.GetDomain(lookupAddress);
            if (domain == null)
            {
                return null;
            }

            // When the found domain has no cached result, the search goes on through recursion
            // from lookupAddress, which calls CreateNester again on each level until it reaches a
            // host ID or a domain that has a cached result. A host ID with no cached result still
            // returns its domain.
            if (DisconnectStub(domain.Address) == null)
            {
                if (lookupAddress.IsHostID)
                {
                    return domain;
                }

                domain = ExtractBuilder(lookupAddress);
            }

            return domain;
        }

        /// <summary>
        /// Updates the domains affected by a newly added route.
        /// </summary>
        /// <param name="route">The route to update</param>
        public IEnumerable<RoutingQueryResult> UpdateRoutedDomains(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            var query = Query;
            return query == null
                ? Enumerable.Empty<RoutingQueryResult>()
                : query.UpdateRoutedDomains(route, GetRelatedResults(route));
        }

        /// <summary>
        /// Updates the domains affected by a removed route.
        /// </summary>
        /// <param name="route">The route to update</param>
        public IEnumerable<RoutingQueryResult> UpdateUnroutedDomains(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            var query = Query;
            return query == null
                ? Enumerable.Empty<RoutingQueryResult>()
                : query.UpdateUnroutedDomains(route, GetRelatedResults(route));
        }

        /// <summary>
        /// This is a lazy iterator, so none of this runs until the query enumerates the sequence it
        /// was given. It yields at most three results, in this order: the result for the route's
        /// relevant address (after redirection), then the result for the domain that aliases it,
        /// then the result for the domain it aliases. Each of these is included only when a cached
        /// result exists.
        /// </summary>
        private IEnumerable<RoutingQueryResult> GetRelatedResults(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            var query = Query;
            if (query == null)
            {
                yield break;
            }

            var address = route.RegisterTreeNode(query);
            // RegisterTreeNode returns FullyMasked for Send queries, so those routes never yield
            // related results.
            if (address == Address.FullyMasked)
            {
                yield break;
            }

            var domains = Domains;
            if (domains == null)
            {
                yield break;
            }

            var originalAddress = GetOriginalAddress(address);

            var domain = domains.GetDomain(originalAddress);
            if (domain == null)
            {
                yield break;
            }

            {
                var result = DisconnectStub(originalAddress);
                if (result != null)
                {
                    yield return result;
                }
            }

            var context = query.RoutingContext;
            // A domain that is not a Component is passed to SortStream as null.
            domain = context == null
                ? null
                : ViewDesignerDatabaseEditor.SortStream(context, domain as Component);

            if (domain == null)
            {
                yield break;
            }

            {
                var alias = domain.AliasedBy;
                if (alias != Domain.NoAlias)
                {
                    var result = DisconnectStub(alias);
                    if (result != null)
                    {
                        yield return result;
                    }
                }
            }

            {
                var alias = domain.Aliasing;
                if (alias != Domain.NoAlias)
                {
                    var result = DisconnectStub(alias);
                    if (result != null)
                    {
                        yield return result;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates only the top-level results and not the nested ones.
        /// </summary>
        public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            foreach (var result in _results)
            {
                yield return result;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal static class TemplateOptionsDatabaseEditor
    {
        /// <summary>
        /// Picks which endpoint of the route a query cares about, based on its subjects' IO style.
        /// Receive queries use the destination and Source queries use the source. Any other style
        /// outside these three throws.
        /// </summary>
        public static Address RegisterTreeNode(
            this Route route,
            Query query)
        {
            switch (query.Subjects.IOStyle)
            {
                case IoStyle.Send:
                    return Address.FullyMasked;

                case IoStyle.Receive:
                    return route.Destination.Address;

                case IoStyle.Source:
                    return route.Source.Address;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static bool ExtractControl(
            this Route route,
            Domain domain)
        {
            var aliasing = domain.Aliasing;
            // The aliased address takes the place of the domain's own address when the domain has
            // an alias.
            var address = aliasing != Domain.NoAlias ? aliasing : domain.Address;
            Address other;
            // Compares against the opposite endpoint from RegisterTreeNode. Receive addresses are
            // checked against the route source, and Source addresses against the destination. Send
            // addresses never match.
            switch (address.IOStyle)
            {
                case IoStyle.Send:
                    return false;

                case IoStyle.Receive:
                    other = route.Source.Address;
                    break;

                case IoStyle.Source:
                    other = route.Destination.Address;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return address.EqualsOrNests(other);
        }
    }
}
