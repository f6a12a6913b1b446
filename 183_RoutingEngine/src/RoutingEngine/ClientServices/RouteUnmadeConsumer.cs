/*
 * Removed routes are handled like made ones. A run of RouteUnmadeAction items is reduced to its
 * routes, which go to the session's RebuildDatabaseAndReplaceDomain in one call.
 */
using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Consumer of <see cref="RouteUnmadeConsumer.RouteUnmadeAction"/>.
    /// </summary>
    internal sealed class RouteUnmadeConsumer : QueryStateActionConsumer
    {
        public RouteUnmadeConsumer()
        { }

        /// <summary>
        /// Because this is false, a refresh earlier in the same batch never causes these actions to
        /// be skipped.
        /// </summary>
        public override bool RefreshesSession => false;

        public override bool CanConsume(Type actionType)
        {
            return actionType == typeof(RouteUnmadeAction);
        }
        /// <summary>
        /// Consumes actions of type <see cref="RouteUnmadeConsumer.RouteUnmadeAction"/>.
        /// </summary>
        /// <param name="actions">The actions to consume.</param>
        /// <param name="session">The consumer of the actions.</param>
        public override bool Consume(IEnumerable<Object> actions, ComponentResolverDirectoryManager session)
        {
            List<PRIRORA.RoutingEngine.Route> routes = new List<PRIRORA.RoutingEngine.Route>();

            foreach (object action in actions)
            {
                // Anything not wrapped as RouteUnmadeAction is ignored, so an empty list can reach
                // the session.
                if (action is RouteUnmadeAction removed)
                {
                    routes.Add(removed.Route);
                }
            }

            session.RebuildDatabaseAndReplaceDomain(routes);

            // False means this call does not count as a session refresh for the rest of the batch.
            return false;
        }

        /// <summary>
        /// Holds the route taken from the RouteUnmade event args; its distinct type keeps unmade
        /// routes in their own run.
        /// </summary>
        public class RouteUnmadeAction
        {
            private readonly PRIRORA.RoutingEngine.Route route;

            public RouteUnmadeAction(PRIRORA.RoutingEngine.Route route)
            {
                this.route = route;
            }

            public PRIRORA.RoutingEngine.Route Route => route;
        }
    }
}
