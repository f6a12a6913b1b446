/*
 * Extension methods filter sequences of routing query result view models by fields of an address:
 * the host and sub-host, slot or IO index of the least-nested wrapped result, or the component
 * flag of the first wrapped result. The filters are deferred LINQ queries.
 */
using global::PRIRORA.Routing.Remote.Querying;
using global::PRIRORA.Routing.ViewModels;
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Windows;
using global::PRIRORA.UtilsLib;

namespace MelleNor.ViewModels.Live {
    internal static class SelectionHelperPartitionOptions {
        internal static IEnumerable<RoutingQueryResultViewModel> TogglePlugin(this IEnumerable<RoutingQueryResultViewModel> activeSession, ushort parentLock, ushort optionsCache) {
            // The two chained Where filters keep an item only if both host and sub-host match.
            return activeSession.Where(e => e.LeastNestedWrappedQueryResult.Address.Host.Equals(parentLock))
                                .Where(e => e.LeastNestedWrappedQueryResult.Address.SubHost.Equals(optionsCache));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> SaveStream(this IEnumerable<RoutingQueryResultViewModel> activeSession, ushort parentLock) {
            return activeSession.Where(e => e.LeastNestedWrappedQueryResult.Address.Slot.Equals(parentLock));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> ChangeMemory(this IEnumerable<RoutingQueryResultViewModel> activeSession, ushort parentLock) {
            return activeSession.Where(e => e.LeastNestedWrappedQueryResult.Address.IOIndex.Equals(parentLock));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> RebuildPath(this IEnumerable<RoutingQueryResultViewModel> activeSession) {
            // First throws if an item has no wrapped results, but only once the query is
            // enumerated.
            return activeSession.Where(e => e.WrappedQueryResults.First().Address.IsComponent);
        }

        internal static IEnumerable<RoutingQueryResultViewModel> DisconnectBitmap(this RoutableDomainsQueryViewModel activeSession) {
            // First throws InvalidOperationException when FilteredResults is empty, and this
            // happens at call time rather than being deferred.
            return activeSession.FilteredResults.First().DeepTraversalToList(null);
        }
    }
}
