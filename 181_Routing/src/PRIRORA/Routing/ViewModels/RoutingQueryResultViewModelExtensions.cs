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

		/// <summary>
		/// The most nested result each view model wraps.
		/// </summary>
		public static IEnumerable<RoutingQueryResult> GetMostNestedQueryResults(this IEnumerable<RoutingQueryResultViewModel> viewModels)
		{
			return viewModels.Select(viewModel => viewModel.MostNestedWrappedQueryResult);
		}

		/// <summary>
		/// Every result of the view models' trees, depth first: the results each node wraps, then
		/// those of its children.
		/// </summary>
		public static IEnumerable<RoutingQueryResult> AllWrappedQueryResults(this IEnumerable<RoutingQueryResultViewModel> viewModels)
		{
			return viewModels.SelectMany(viewModel => viewModel.WrappedQueryResults.Concat(viewModel.AllWrappedQueryResults()));
		}

		/// <summary>
		/// The last result when the subjects can be routed with it, otherwise null.
		/// </summary>
		public static RoutingQueryResult GetLastIfRoutableToSubject(this IEnumerable<RoutingQueryResult> queryResults)
		{
			var last = queryResults.LastOrDefault();
			return last != null && last.SubjectIsRoutable ? last : null;
		}

		/// <summary>
		/// The first result when the subjects can be routed with it, otherwise null.
		/// </summary>
		public static RoutingQueryResult GetFirstIfRoutableToSubject(this IEnumerable<RoutingQueryResult> queryResults)
		{
			var first = queryResults.FirstOrDefault();
			return first != null && first.SubjectIsRoutable ? first : null;
		}

		/// <summary>
		/// The results from the start on that share its parent (its siblings after it), each once.
		/// </summary>
		public static IEnumerable<RoutingQueryResult> PickExhaustiveRangeStartingFrom(this IEnumerable<RoutingQueryResult> queryResults, RoutingQueryResult start)
		{
			var parent = ParentAddress(start);
			return queryResults.SkipWhile(queryResult => !queryResult.Equals(start)).Where(queryResult => ParentAddress(queryResult) == parent).Distinct();
		}

		private static string ParentAddress(RoutingQueryResult queryResult)
		{
			var address = queryResult.AddressString ?? string.Empty;
			var separator = address.LastIndexOf('.');
			return separator < 0 ? string.Empty : address.Substring(0, separator);
		}

		private static bool Holds(RoutingQueryResultViewModel node, RoutingQueryResult queryResult)
		{
			return node.Wraps(queryResult) || node.Any(child => Holds(child, queryResult));
		}
	}
}
