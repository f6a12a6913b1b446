/*
 * Filters sequences of routing query result view models by address fields, and flattens a query's
 * first filtered result. Each filter is a deferred LINQ Where, so nothing is evaluated until the
 * caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;

namespace MelleNor.ViewModels.Live
{
    internal static class RoutingQueryResultLINQExtensions
    {
        #region Internal Methods

        /// <summary>
        /// A result is kept only if both host and sub-host match the address of its least nested
        /// wrapped result.
        /// </summary>
        internal static IEnumerable<RoutingQueryResultViewModel> WhereHostAndSubHost(this IEnumerable<RoutingQueryResultViewModel> queryResults, ushort host, ushort subHost) =>
            queryResults.Where(queryResult => queryResult.LeastNestedWrappedQueryResult.Address.Host.Equals(host)).Where(queryResult => queryResult.LeastNestedWrappedQueryResult.Address.SubHost.Equals(subHost));

        internal static IEnumerable<RoutingQueryResultViewModel> WhereSlot(this IEnumerable<RoutingQueryResultViewModel> queryResults, ushort slot) =>
            queryResults.Where(queryResult => queryResult.LeastNestedWrappedQueryResult.Address.Slot.Equals(slot));

        internal static IEnumerable<RoutingQueryResultViewModel> WhereIOIndex(this IEnumerable<RoutingQueryResultViewModel> queryResults, ushort ioIndex) =>
            queryResults.Where(queryResult => queryResult.LeastNestedWrappedQueryResult.Address.IOIndex.Equals(ioIndex));

        /// <summary>
        /// Unlike the other filters, this one reads the address of the first wrapped result. First
        /// throws if any enumerated result has no wrapped results.
        /// </summary>
        internal static IEnumerable<RoutingQueryResultViewModel> WhereIsComponent(this IEnumerable<RoutingQueryResultViewModel> queryResults) =>
            queryResults.Where(queryResult => queryResult.WrappedQueryResults.First().Address.IsComponent);

        /// <summary>
        /// First throws when FilteredResults is empty.
        /// </summary>
        internal static IEnumerable<RoutingQueryResultViewModel> FlattenFirstFilteredResults(this RoutableDomainsQueryViewModel query) =>
            query.FilteredResults.First().DeepTraversalToList(null);

        #endregion Internal Methods
    }
}
