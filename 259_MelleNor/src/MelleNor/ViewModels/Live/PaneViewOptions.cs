/*
 * Extension methods that narrow a sequence of routing query result view models by fields of their
 * address, and fetch all results of a query. The address filters check the least nested wrapped
 * result, while ComponentsOnly checks the first wrapped result instead. The filters are lazy LINQ
 * queries, so they can be chained and run only when enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;

namespace MelleNor.ViewModels.Live
{
    internal static class PaneViewOptions
    {
        internal static IEnumerable<RoutingQueryResultViewModel> FilterByHostAndSubHost(this IEnumerable<RoutingQueryResultViewModel> results, ushort host, ushort subHost)
        {
            // A result is kept only when both host and subhost match.
            return results.Where(result => result.LeastNestedWrappedQueryResult.Address.Host.Equals(host)).Where(result => result.LeastNestedWrappedQueryResult.Address.SubHost.Equals(subHost));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> FilterBySlot(this IEnumerable<RoutingQueryResultViewModel> results, ushort slot)
        {
            return results.Where(result => result.LeastNestedWrappedQueryResult.Address.Slot.Equals(slot));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> FilterByIOIndex(this IEnumerable<RoutingQueryResultViewModel> results, ushort ioIndex)
        {
            return results.Where(result => result.LeastNestedWrappedQueryResult.Address.IOIndex.Equals(ioIndex));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> ComponentsOnly(this IEnumerable<RoutingQueryResultViewModel> results)
        {
            // First throws if a result wraps no query results.
            return results.Where(result => result.WrappedQueryResults.First().Address.IsComponent);
        }

        internal static IEnumerable<RoutingQueryResultViewModel> AllResults(this RoutableDomainsQueryViewModel query)
        {
            // Only the first filtered result is used; First throws when FilteredResults is empty.
            return query.FilteredResults.First().DeepTraversalToList();
        }
    }
}
