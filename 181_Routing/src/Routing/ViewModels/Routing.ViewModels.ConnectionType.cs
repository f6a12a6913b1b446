/*
 * Picks routing query results from a set of selected view models. Each call takes one snapshot of
 * the selection and returns the most nested query results of those entries. It returns them only
 * when the last selected entry wraps at least one routable result.
 */
namespace Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using PRIRORA.Routing.ViewModels;
	using PRIRORA.Routing.ViewModels.ResultPicking;
	using PRIRORA.UtilsLib;

	internal class SelectedResultsPicker : DisposableObject,IPicksQueryResults
	{
		private readonly IEnumerable<RoutingQueryResultViewModel>
									selectedResults;

		public SelectedResultsPicker(IEnumerable<RoutingQueryResultViewModel> selectedResults)
		{
			this.selectedResults = selectedResults;
		}

		public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
		{
			// ToArray enumerates the selection once, so the emptiness check and the last-index
			// lookup below both read the same snapshot.
			RoutingQueryResultViewModel[] results = this.selectedResults.ToArray();

			if(results.Length == 0)
			{
				return Enumerable.Empty<RoutingQueryResult>();
			}
			else
			{
				// Only the last selected entry is tested. If none of its wrapped results is
				// routable, nothing is returned, even when earlier entries are routable.
				if(results[results.Length - 1].WrappedQueryResults.FirstOrDefault(result=>result.SubjectIsRoutable) == null)
					return Enumerable.Empty<RoutingQueryResult>();

				return results.GetMostNestedQueryResults();
			}
		}
	}
}
