/*
 * Returns results only when the last view model in the sequence wraps a routable result, and then
 * returns MostNestedWrappedQueryResults over all of them.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels.ResultPicking;

namespace Routing.ViewModels
{
    internal class TreeNodeStackActivityQueue : IPicksQueryResults
    {
        private readonly IEnumerable<RoutingQueryResultViewModel> queryResultViewModels;

        public TreeNodeStackActivityQueue(IEnumerable<RoutingQueryResultViewModel> viewModels)
        {
            queryResultViewModels = viewModels;
        }

        public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
        {
            // Materializing once lets the empty check and the last-element read use the same
            // snapshot.
            var viewModels = queryResultViewModels.ToArray();

            if (viewModels.Length == 0)
                return Enumerable.Empty<RoutingQueryResult>();

            // Only the last view model is tested for a routable result.
            var queryResult =
            viewModels[viewModels.Length - 1].WrappedQueryResults.FirstOrDefault(result => result.SubjectIsRoutable);

            if (queryResult == null)
                return Enumerable.Empty<RoutingQueryResult>();

            return viewModels.MostNestedWrappedQueryResults();
        }
    }
}
