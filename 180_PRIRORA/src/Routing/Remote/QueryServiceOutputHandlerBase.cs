/*
 * Gives query service callbacks a base whose three result handlers discard their arguments,
 * leaving message processing as the only member a subclass must supply.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;

namespace PRIRORA.Routing.Remote
{
    internal abstract class QueryServiceOutputHandlerBase : IHandlesQueryServiceOutput
    {
        protected QueryServiceOutputHandlerBase()
        {
        }

        /// <summary>
        /// Ignores the subjects and results; the method is not virtual, so a derived class cannot
        /// override it.
        /// </summary>
        public void HandleQueryResults(SubjectCollection subjects, RoutingQueryResult[] queryResults)
        {
        }

        public void HandleRefreshedResults(RoutingQueryResult[] refreshedResults)
        {
        }

        public void HandleRemovedResults(RoutingQueryResult[] removedResults)
        {
        }

        /// <summary>
        /// Handles an incoming <see cref="MsgEventArgs"/>.
        /// </summary>
        /// <param name="message">The message that was received.</param>
        public abstract void ProcessMessage(MsgEventArgs message);
    }
}
