/*
 * Picks the most nested wrapped query results from a fixed sequence of result view models, or
 * nothing when the last one is not routable.
 */
namespace Routing.ViewModels
{
	using PRIRORA.UtilsLib;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.Routing.ViewModels;
	using PRIRORA.Routing.ViewModels.ResultPicking;

	internal class RoutableResultsPicker : PRIRORA.UtilsLib.DisposableObject, IPicksQueryResults
	{
		private readonly IEnumerable<RoutingQueryResultViewModel> results;

		public RoutableResultsPicker(IEnumerable<RoutingQueryResultViewModel> results)
		{
			this.results = results;
		}

		public IEnumerable<PRIRORA.Routing.Remote.Querying.RoutingQueryResult> PickResults(PickResultsOptions options)
		{
			var resultArray = results.ToArray(); if (resultArray.Length == 0) { return Enumerable.Empty<PRIRORA.Routing.Remote.Querying.RoutingQueryResult>(); }
			// Only the last item decides: if none of its wrapped results has a routable subject,
			// nothing is returned even when earlier items are routable.
			if (resultArray[resultArray.Length - 1].WrappedQueryResults.FirstOrDefault(x => x.SubjectIsRoutable) == null) { return Enumerable.Empty<PRIRORA.Routing.Remote.Querying.RoutingQueryResult>(); }
			return resultArray.MostNestedWrappedQueryResults();
		}
	}
}
