/*
 * Extension filters narrow a sequence of routing query result view models by parts of each
 * result's address, and one helper flattens the first filtered result of a domains query. The
 * filters are lazy LINQ Where calls, so they can be chained and only run when enumerated.
 */
namespace MelleNor.ViewModels.Live
{
    using PRIRORA.Routing.Remote.Querying;    
    using PRIRORA.Routing.ViewModels;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;    
    using System.Linq;    

    internal static class RoutingQueryResultExtensions
    {
        internal static IEnumerable<RoutingQueryResultViewModel> WhereHostAndSubHost(this IEnumerable<RoutingQueryResultViewModel> results, ushort host, ushort subHost)
        {
            // Both values must match; the two chained Where calls act like one condition joined
            // with a logical and.
            return results.Where(_ => _.LeastNestedWrappedQueryResult.Address.Host.Equals(host)).Where(_ => _.LeastNestedWrappedQueryResult.Address.SubHost.Equals(subHost));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> WhereSlot(this IEnumerable<RoutingQueryResultViewModel> results, ushort slot)
        {
            return results.Where(_ => _.LeastNestedWrappedQueryResult.Address.Slot.Equals(slot));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> WhereIOIndex(this IEnumerable<RoutingQueryResultViewModel> results, ushort ioIndex)
        {
            return results.Where(_ => _.LeastNestedWrappedQueryResult.Address.IOIndex.Equals(ioIndex));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> WhereComponent(this IEnumerable<RoutingQueryResultViewModel> results)
        {
            // Unlike the other filters, this checks the first entry of WrappedQueryResults, not
            // LeastNestedWrappedQueryResult; First throws if that list is empty.
            return results.Where(_ => _.WrappedQueryResults.First().Address.IsComponent);
        }

        internal static IEnumerable<RoutingQueryResultViewModel> FlattenFirstResults(this RoutableDomainsQueryViewModel query)
        {
            // First throws when FilteredResults is empty.
            return query.FilteredResults.First().DeepTraversalToList<RoutingQueryResultViewModel>(null);
        }
    }
}
