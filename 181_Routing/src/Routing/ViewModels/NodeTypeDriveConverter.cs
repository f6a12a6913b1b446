using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;

namespace Routing.ViewModels
{
    /// <summary>
    /// Converts <see cref="RoutingQueryResultViewModel"/>s to <see
    /// cref="RoutingQueryResult"/>s. Nothing is returned unless the last selected query result
    /// wraps a routable query result.
    /// </summary>
    /// <seealso cref="PRIRORA.Routing.ViewModels.MelleNor.XySubjectRoutingViewModel"/>
    internal class NodeTypeDriveConverter : IPicksQueryResults
    {
        /// <param name="queryResults">
        /// The selected query results. These query results will be converted to routing paths.
        /// </param>
        public NodeTypeDriveConverter(IEnumerable<RoutingQueryResultViewModel> queryResults)
        {
            this.queryResults = queryResults;
        }

        public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
        {
            var queriesArray = queryResults.ToArray();
            if (queriesArray.Length == 0)
            {
                return Enumerable.Empty<RoutingQueryResult>();
            }

            var selectedResult = queriesArray[queriesArray.Length - 1].WrappedQueryResults
                                                                      .FirstOrDefault(result => result.SubjectIsRoutable);
            if (selectedResult == null)
            {
                return Enumerable.Empty<RoutingQueryResult>();
            }

            return queriesArray.MostNestedWrappedQueryResults();
        }

        readonly IEnumerable<RoutingQueryResultViewModel> queryResults;
    }
}
