/*
 * Extension methods that narrow sequences of routing query results by address fields, plus one
 * that flattens a query's first filtered result. The address filters compare the Host, SubHost,
 * Slot and IOIndex of each result's LeastNestedWrappedQueryResult and can be chained to narrow
 * step by step. Each filter uses deferred Where, so nothing is evaluated until the caller
 * enumerates.
 */
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleNor.ViewModels.Live
{
    internal static class EditorTypeBookmarkConverter
    {
        internal static IEnumerable<RoutingQueryResultViewModel> ChangeProcess(
            this IEnumerable<RoutingQueryResultViewModel> results
            , UInt16 host
            , UInt16 subHost)
        {
            // An element is kept only when both Host and SubHost match.
            return results
                .Where(p => p.LeastNestedWrappedQueryResult.Address.Host.Equals(host))
                .Where(p => p.LeastNestedWrappedQueryResult.Address.SubHost.Equals(subHost))
                ;
        }

        internal static IEnumerable<RoutingQueryResultViewModel> ReplaceBuilder(
            this IEnumerable<RoutingQueryResultViewModel> results
            , UInt16 slot)
        {
            return results
                .Where(p => p.LeastNestedWrappedQueryResult.Address.Slot.Equals(slot));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> PublishSelection(
            this IEnumerable<RoutingQueryResultViewModel> results
            , UInt16 ioIndex)
        {
            return results
                .Where(p => p.LeastNestedWrappedQueryResult.Address.IOIndex.Equals(ioIndex));
        }

        internal static IEnumerable<RoutingQueryResultViewModel> UncheckStream(
            this IEnumerable<RoutingQueryResultViewModel> results)
        {
            // Only the first wrapped result is checked, and enumerating throws
            // InvalidOperationException if any element's WrappedQueryResults is empty.
            return results
                .Where(p => 
                    p.WrappedQueryResults
                        .First().Address.IsComponent);
        }

        internal static IEnumerable<RoutingQueryResultViewModel> LoadMenu(
            this RoutableDomainsQueryViewModel query)
        {
            // First() runs at call time and throws InvalidOperationException when FilteredResults
            // is empty.
            return query
                .FilteredResults
                .First()
                .DeepTraversalToList(null);
        }
    }
}
