using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace MelleNor.ViewModels.Live {
	/// <summary>
	/// The filters are lazy and can be chained; nothing runs until the result is enumerated. The
	/// host, slot and I/O filters test the least nested wrapped result, while SortStore tests the
	/// first wrapped result, which throws on an empty list.
	/// </summary>
	internal static class PackageDesignerLineContext {
		/// <summary>
		/// Filters results by host and sub-host.
		/// </summary>
		internal static IEnumerable<RoutingQueryResultViewModel> AttachComponent(this IEnumerable<RoutingQueryResultViewModel> source, ushort host, ushort subHost) =>
			source
				.Where(result => result.LeastNestedWrappedQueryResult.Address.Host.Equals(host))
				.Where(result => result.LeastNestedWrappedQueryResult.Address.SubHost.Equals(subHost));

		/// <summary>
		/// Filters results by slot.
		/// </summary>
		internal static IEnumerable<RoutingQueryResultViewModel> ReplaceDomain(this IEnumerable<RoutingQueryResultViewModel> source, ushort slot) =>
			source.Where(result => result.LeastNestedWrappedQueryResult.Address.Slot.Equals(slot));

		/// <summary>
		/// Filters results by I/O index.
		/// </summary>
		internal static IEnumerable<RoutingQueryResultViewModel> ConnectToolbox(this IEnumerable<RoutingQueryResultViewModel> source, ushort ioIndex) =>
			source.Where(result => result.LeastNestedWrappedQueryResult.Address.IOIndex.Equals(ioIndex));

		/// <summary>
		/// Keeps only results whose first wrapped result addresses a component.
		/// </summary>
		internal static IEnumerable<RoutingQueryResultViewModel> SortStore(this IEnumerable<RoutingQueryResultViewModel> source) =>
			source.Where(result => result.WrappedQueryResults.First().Address.IsComponent);

		/// <summary>
		/// Flattens only the first group of the filtered results; later groups are ignored. The
		/// cast throws if FilteredResults is not a sequence of lists, and First throws if there are
		/// no groups.
		/// </summary>
		internal static IEnumerable<RoutingQueryResultViewModel> DisconnectEditor(this RoutableDomainsQueryViewModel domainsQuery) =>
			((IEnumerable<List<RoutingQueryResultViewModel>>)domainsQuery.FilteredResults).First().DeepTraversalToList(null);
	}
}
