using System;
using System.Collections.Generic;

using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Handles routes unmade by the routing server.
    /// Data consumer is the routing server updates handler.
    /// </summary>
    internal sealed class RouteUnmadeUpdatesProcessor : RoutingServerUpdatesProcessor
    {
        #region UpdatesProcessor overrides

        public override bool CanProcess(Type type)
        {
            return (type == typeof(RouteUnmadeEventArgs));
        }

        /// <summary>
        /// All unmade routes in the run are passed to the handler in one call, in arrival order.
        /// The method always returns false.
        /// </summary>
        protected override bool Process(
            IEnumerable<object> updateArgs,
            PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesRoutingServerUpdates updatesHandler)
        {
            var routes = new List<Route>();
            foreach (var updateArg in updateArgs)
            {
                if (updateArg is RouteUnmadeEventArgs routeUnmadeArgs)
                {
                    routes.Add(routeUnmadeArgs.Route);
                }
            }

            updatesHandler.HandleRoutesUnmade(routes);
            return false;
        }

        #endregion

        #region RouteUnmadeEventArgs class

        /// <summary>
        /// Used as a container to encapsulate a route
        /// while it's added to the update queue.
        /// </summary>
        public class RouteUnmadeEventArgs
        {
            private readonly Route _route;

            /// <summary>
            /// Initializes a new instance of the <see cref="RouteUnmadeEventArgs"/> class.
            /// </summary>
            /// <param name="route">The route.</param>
            public RouteUnmadeEventArgs(Route route)
            {
                _route = route;
            }

            /// <summary>
            /// Gets the route.
            /// </summary>
            /// <value>The route.</value>
            public Route Route
            {
                get { return _route; }
            }
        }

        #endregion
    }
}
