/*
 * Extension filters narrow a sequence of routing query result view models by address fields and
 * can be chained, e.g. results.WhereHostAndSubHost(h, s).WhereSlot(n). Each filter is lazy LINQ,
 * so no test runs until the sequence is enumerated, and each new enumeration runs the tests again.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;

namespace MelleNor.ViewModels.Live {
    internal static class RoutingQueryResultFilters {
        internal static IEnumerable<RoutingQueryResultViewModel> WhereHostAndSubHost(
                this IEnumerable<RoutingQueryResultViewModel> results,
                ushort host,
                ushort subHost) {
            // A result passes only when both host and subhost match; e.g. host 3, subHost 0 keeps
            // address 3/0 but drops 3/1.
            return results
                .Where(resultViewModel =>
                    resultViewModel.LeastNestedWrappedQueryResult.Address.Host
                                    .Equals(host))
                .Where(resultViewModel =>
                    resultViewModel.LeastNestedWrappedQueryResult.Address.SubHost
                                    .Equals(subHost));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> WhereSlot(
                this IEnumerable<RoutingQueryResultViewModel> results,
                ushort slot) {
            return results
                .Where(resultViewModel =>
                    resultViewModel.LeastNestedWrappedQueryResult.Address.Slot
                                    .Equals(slot));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> WhereIOIndex(
                this IEnumerable<RoutingQueryResultViewModel> results,
                ushort ioIndex) {
            return results
                .Where(resultViewModel =>
                    resultViewModel.LeastNestedWrappedQueryResult.Address.IOIndex
                                    .Equals(ioIndex));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> WhereComponent(
                this IEnumerable<RoutingQueryResultViewModel> results) {
            // Unlike the other filters, this tests the first wrapped result, not the least nested
            // one; a result with no wrapped results makes First throw during enumeration.
            return results.Where(resultViewModel =>
                resultViewModel.WrappedQueryResults.First().Address.IsComponent);
        }

        internal static IEnumerable<RoutingQueryResultViewModel> FlattenFirstResults(
                this RoutableDomainsQueryViewModel queryViewModel) {
            // Only the first filtered result is traversed, and First throws if FilteredResults is
            // empty.
            return queryViewModel.FilteredResults.First()
                .DeepTraversalToList(null);
        }
    }
}
