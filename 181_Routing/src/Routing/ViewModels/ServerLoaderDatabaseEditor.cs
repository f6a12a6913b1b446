/*
 * Turns a set of selected result view models into the query results to pick. The selection is read
 * lazily, once on each PickResults call, and only the last selected entry decides whether anything
 * is returned. Dispose forwards to a virtual hook that does nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.Routing.Remote.Querying;

namespace Routing.ViewModels
{
    internal class ServerLoaderDatabaseEditor : IPicksQueryResults, IDisposable {
        private readonly IEnumerable<RoutingQueryResultViewModel> selectedResults;

        public ServerLoaderDatabaseEditor(IEnumerable<RoutingQueryResultViewModel> selectedResults)
        {
            this.selectedResults = selectedResults;
        }

        #region IPicksQueryResults

        public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
        {
            // Materializes the sequence once, so the length check and the last-element access see
            // the same snapshot.
            var results = selectedResults.ToArray();
            if (results.Length == 0) {
                return Enumerable.Empty<RoutingQueryResult>();
            }
            // If the last selected entry wraps no routable result, nothing is picked. Otherwise
            // the most nested results of every selected entry are returned, routable or not.
            return results[results.Length - 1].WrappedQueryResults.FirstOrDefault(c => c.SubjectIsRoutable) == null ? Enumerable.Empty<RoutingQueryResult>() : results.MostNestedWrappedQueryResults();
        }

        #endregion IPicksQueryResults

        #region IDisposable

        public void Dispose()
        {
            // Calls the virtual hook with true to mark an explicit Dispose call.
            InsertXmlFile(true);
        }

        protected virtual void InsertXmlFile(bool disposing)
        {
        }

        #endregion IDisposable
    }
}
