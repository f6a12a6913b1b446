/*
 * Extension methods narrow a sequence of routing query result view models by the address of each
 * result's least nested wrapped query result, or keep only component results. Each filter is a
 * lazy LINQ Where, so filters chain and run only when enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using PRIRORA.Routing.ViewModels;

namespace MelleNor.ViewModels.Live
{
  internal static class RoutingQueryResultFilters
  {
    internal static IEnumerable<RoutingQueryResultViewModel> FilterByHostAndSubHost(
      this IEnumerable<RoutingQueryResultViewModel> results,
      ushort host,
      ushort subHost)
    {
      // Two chained Where calls, so a result passes only if both host and sub-host match.
      return results.Where(result => result.LeastNestedWrappedQueryResult.Address.Host.Equals(host)).Where(result => result.LeastNestedWrappedQueryResult.Address.SubHost.Equals(subHost));
    }

    internal static IEnumerable<RoutingQueryResultViewModel> FilterBySlot(
      this IEnumerable<RoutingQueryResultViewModel> results,
      ushort slot)
    {
      return results.Where(result => result.LeastNestedWrappedQueryResult.Address.Slot.Equals(slot));
    }

    internal static IEnumerable<RoutingQueryResultViewModel> FilterByIOIndex(
      this IEnumerable<RoutingQueryResultViewModel> results,
      ushort ioIndex)
    {
      return results.Where(result => result.LeastNestedWrappedQueryResult.Address.IOIndex.Equals(ioIndex));
    }

    internal static IEnumerable<RoutingQueryResultViewModel> FilterComponents(
      this IEnumerable<RoutingQueryResultViewModel> results)
    {
      // This checks the first wrapped result, not the least nested one, and First() throws if a
      // result has none.
      return results.Where(result => result.WrappedQueryResults.First().Address.IsComponent);
    }

    internal static IEnumerable<RoutingQueryResultViewModel> GetAllResults(
      this RoutableDomainsQueryViewModel query)
    {
      // Only the first filtered result is traversed, and First() throws when FilteredResults is
      // empty.
      return query.FilteredResults.First().DeepTraversalToList(null);
    }
  }
}
