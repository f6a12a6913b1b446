using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;

namespace ConsoleRouting
{
    // Type that takes the routing interface messages and puts them towards the display objects.
    class RoutingQueryDisplayHandler : ServiceMessageHandler, IHandlesQueryServiceOutput
    {
        /// <summary>
        /// Forwards query output to the displays of the given function, tagging each with the kind
        /// of request.
        /// </summary>
        public RoutingQueryDisplayHandler(AssignerFunction function)
            : base(function)
        {
        }

        #region IHandleQueryServiceOutput Members

        /// <summary>
        /// Handle the results from a query.
        /// </summary>
        /// <param name="subjects">Subjects being queried.</param>
        /// <param name="queryResults">Results of the queries.</param>
        void IHandlesQueryServiceOutput.HandleQueryResults(SubjectCollection subjects, RoutingQueryResult[] queryResults)
        {
            Function.SendToDisplays(new RoutingValueEventArgs
                                      {
                                          Request = RoutingRequest.Query,
                                          QueryResults = queryResults,
                                          Subjects = subjects,
                                      });
        }

        /// <summary>
        /// Handle the results of an automatically registered query.
        /// </summary>
        void IHandlesQueryServiceOutput.HandleRefreshedResults(RoutingQueryResult[] queryResults)
        {
            // Refreshed and removed results carry no subjects, only the request kind and results.
            Function.SendToDisplays(new RoutingValueEventArgs
                                      {
                                          Request = RoutingRequest.Auto_Refresh,
                                          QueryResults = queryResults
                                      });
        }

        /// <summary>
        /// Handle the removal of a previous result.
        /// </summary>
        void IHandlesQueryServiceOutput.HandleRemovedResults(RoutingQueryResult[] queryResults)
        {
            Function.SendToDisplays(new RoutingValueEventArgs
                                      {
                                          Request = RoutingRequest.Auto_Remove,
                                          QueryResults = queryResults
                                      });
        }

        #endregion
    }
}
