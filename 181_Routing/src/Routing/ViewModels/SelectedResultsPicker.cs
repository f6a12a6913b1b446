/*
 * Turns the selected result view models into routing query results to pick. An empty selection
 * yields nothing, as does one whose last item wraps no routable result; otherwise the most nested
 * wrapped results of the whole selection are returned. The options argument is not read, and
 * disposal releases nothing.
 */
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing.ViewModels
{
    internal class SelectedResultsPicker : IPicksQueryResults, IDisposable
    {
        private readonly IEnumerable<RoutingQueryResultViewModel> selectedResults;

        public SelectedResultsPicker(
          IEnumerable<RoutingQueryResultViewModel> selectedResults)
        {
            this.selectedResults = selectedResults;
        }

        public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
        {
            // The sequence is enumerated once into an array, so the last element can be indexed.
            RoutingQueryResultViewModel[] results = selectedResults.ToArray();
            if (results.Length == 0)
            {
                return Enumerable.Empty<RoutingQueryResult>();
            }

            RoutingQueryResult lastResult = results[results.Length - 1].WrappedQueryResults.FirstOrDefault(r => r.SubjectIsRoutable);
            // Only the last selected item is checked; earlier items are returned even if none of
            // their results is routable.
            return (lastResult != null) ? results.MostNestedWrappedQueryResults() : Enumerable.Empty<RoutingQueryResult>();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
