/*
 * Chainable, lazily evaluated LINQ filters over routing query result view models. Most of them
 * compare one field of the address of each result's least nested wrapped result. Components
 * instead tests the first wrapped result. VisibleDomains flattens a domain tree.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;

namespace MelleNor.ViewModels.Live
{
    internal static class RoutingQueryResultFilters
    {
        internal static IEnumerable<RoutingQueryResultViewModel> FilterByHost(this IEnumerable<RoutingQueryResultViewModel> results
            , ushort host, ushort subHost)
        {
            // A result passes only when host and sub-host both match. The address is fetched once
            // for each test.
            return results
                 .Where(e => e.LeastNestedWrappedQueryResult.GetAddress().Host.Equals(host))
                 .Where(e => e.LeastNestedWrappedQueryResult.GetAddress().SubHost.Equals(subHost));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> FilterBySlot(this IEnumerable<RoutingQueryResultViewModel> results, ushort slot)
        {
            return results.Where(e => e.LeastNestedWrappedQueryResult.GetAddress().Slot.Equals(slot));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> FilterByIOIndex(this IEnumerable<RoutingQueryResultViewModel> results, ushort ioIndex)
        {
            return results.Where(e => e.LeastNestedWrappedQueryResult.GetAddress().IO.Equals(ioIndex));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> Components(this IEnumerable<RoutingQueryResultViewModel> results)
        {
            // First throws if a result has no wrapped results.
            return results.Where(e => e.WrappedQueryResults.First().GetAddress().IsComponent);
        }

        internal static IEnumerable<RoutingQueryResultViewModel> VisibleDomains(this RoutableDomainsQueryViewModel query)
        {
            // This throws if FilteredResults is empty. The hidden test is applied to each node
            // after the traversal.
            return query.FilteredResults.First().DeepTraverseParentToChild(e => e.ChildDomains).Where(e => !e.IsHidden);
        }
    }
}
