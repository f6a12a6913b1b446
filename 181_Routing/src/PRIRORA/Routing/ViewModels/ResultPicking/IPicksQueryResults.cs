/*
 * Declares the interface for choosing routing query results according to the given pick options.
 */
using System.Collections.Generic;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.Routing.ViewModels.ResultPicking
{
    public interface IPicksQueryResults
    {
        IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options);
    }
}
