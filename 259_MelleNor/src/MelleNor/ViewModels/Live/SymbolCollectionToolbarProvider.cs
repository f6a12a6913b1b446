/*
 * Chainable extension filters that narrow routing query results by address fields (host and
 * sub-host, slot, IO index, component flag); each is deferred LINQ, evaluated only when
 * enumerated.
 */
namespace MelleNor.ViewModels.Live
{
  using PRIRORA.Routing.ViewModels;
  using PRIRORA.UtilsLib;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  internal static class SymbolCollectionToolbarProvider
  {
    /// <summary>
    /// Keeps results whose least-nested wrapped result matches both host and sub-host; the two
    /// Where calls act as a logical AND.
    /// </summary>
    internal static IEnumerable<RoutingQueryResultViewModel> SearchActivity(
      this IEnumerable<RoutingQueryResultViewModel> results,
    ushort host,
    ushort subHost)
    {
      return results
        .Where((result) => result.LeastNestedWrappedQueryResult.Address.Host.Equals(host))
        .Where((result) => result.LeastNestedWrappedQueryResult.Address.SubHost.Equals(subHost));
    }
    internal static IEnumerable<RoutingQueryResultViewModel> ReplacePage(
      this IEnumerable<RoutingQueryResultViewModel> results,
    ushort slot)
    {
      return results.Where((result) => result.LeastNestedWrappedQueryResult.Address.Slot.Equals(slot));
    }
    internal static IEnumerable<RoutingQueryResultViewModel> ShowNetwork(
      this IEnumerable<RoutingQueryResultViewModel> results,
    ushort ioIndex)
    {
      return results.Where((result) => result.LeastNestedWrappedQueryResult.Address.IOIndex.Equals(ioIndex));
    }

    /// <summary>
    /// Tests only the first wrapped result's address; First throws if a result has no wrapped
    /// results.
    /// </summary>
    internal static IEnumerable<RoutingQueryResultViewModel> AttachWindow(
      this IEnumerable<RoutingQueryResultViewModel> results) =>
      results.Where(X => X.WrappedQueryResults.First().Address.IsComponent);

    /// <summary>
    /// Uses only the first filtered result and throws if FilteredResults is empty.
    /// </summary>
    internal static IEnumerable<RoutingQueryResultViewModel> CopyBuilder(
      this RoutableDomainsQueryViewModel query) =>
      query.FilteredResults.First().DeepTraversalToList();
  }
}
