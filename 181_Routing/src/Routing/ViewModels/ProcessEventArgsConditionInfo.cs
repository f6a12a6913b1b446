/*
 * Picks routing query results from a captured set of result view models, but only when the last of
 * them wraps a routable subject; otherwise nothing is picked.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.UtilsLib.Composition;

namespace Routing.ViewModels
{
	internal class ProcessEventArgsConditionInfo : EphemeralObject, IPicksQueryResults
	{
		private readonly IEnumerable<RoutingQueryResultViewModel> queryResults;

		public ProcessEventArgsConditionInfo ( [NotNull] IEnumerable<RoutingQueryResultViewModel> selectedQueryResults )
		{
			queryResults = selectedQueryResults;
		}

		public IEnumerable<RoutingQueryResult> PickResults ( PickResultsOptions options )
		{
			RoutingQueryResultViewModel[] _queryResults = queryResults.ToArray();
			if (_queryResults.Length == 0) return Enumerable.Empty<RoutingQueryResult>();

			// True when the last view model has no routable wrapped result; only the last one is
			// checked, so earlier ones cannot enable picking.
			bool presenceOfResults = _queryResults[_queryResults.Length - 1].WrappedQueryResults.FirstOrDefault(result => result.SubjectIsRoutable) == null;

			if (presenceOfResults) return Enumerable.Empty<RoutingQueryResult>();

			return _queryResults.MostNestedWrappedQueryResults();
		}
	}
}
