namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;

	/// <summary>
	/// A list of result trees built from, refreshed by and cleared of a query's results (written
	/// from its caller, RoutedDomainsQueryViewModel).
	/// </summary>
	public static class RoutingQueryResultViewModelExtensions
	{
		/// <summary>
		/// One result tree per result.
		/// </summary>
		public static IEnumerable<RoutingQueryResultViewModel> BuildViewModels(this IEnumerable<RoutingQueryResult> queryResults)
		{
			return (queryResults ?? Enumerable.Empty<RoutingQueryResult>()).Select(queryResult => new RoutingQueryResultViewModel(queryResult));
		}

		/// <summary>
		/// A refreshed result stands in place of the tree with its address, or is added; the new
		/// tree is returned when it brings the most nested result, which no tree held before,
		/// otherwise null.
		/// </summary>
		public static RoutingQueryResultViewModel RefreshOrAddDomain(this ObservableCollection<RoutingQueryResultViewModel> results, RoutingQueryResult queryResult, RoutingQueryResult mostNested)
		{
			var isNew = !results.Any(result => Holds(result, mostNested));
			var viewModel = new RoutingQueryResultViewModel(queryResult);
			var existing = results.FirstOrDefault(result => result.Wraps(queryResult));
			if (existing != null)
			{
				results[results.IndexOf(existing)] = viewModel;
			}
			else
			{
				results.Add(viewModel);
			}

			return isNew ? viewModel : null;
		}

		/// <summary>
		/// Drops the trees that wrap a removed result.
		/// </summary>
		public static void RemoveDomains(this ObservableCollection<RoutingQueryResultViewModel> results, IEnumerable<RoutingQueryResult> removedResults)
		{
			var removed = removedResults.ToArray();
			foreach (var result in results.Where(result => removed.Any(result.Wraps)).ToArray())
			{
				results.Remove(result);
			}
		}

		private static bool Holds(RoutingQueryResultViewModel node, RoutingQueryResult queryResult)
		{
			return node.Wraps(queryResult) || node.Any(child => Holds(child, queryResult));
		}
	}
}
