using System;
using System.Collections.Generic;

using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Handles routes made by the routing server.
    /// Data consumer is the routing server updates handler.
    /// </summary>
    internal sealed class RouteMadeUpdatesProcessor : RoutingServerUpdatesProcessor
    {
        #region UpdatesProcessor overrides

        public override bool CanProcess(Type type)
        {
            return (type == typeof(RouteMadeEventArgs));
        }

        /// <summary>
        /// All routes in the run are passed to the handler in one call, in arrival order. The
        /// method always returns false.
        /// </summary>
        protected override bool Process(
            IEnumerable<object> updateArgs,
            PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesRoutingServerUpdates updatesHandler)
        {
            var routes = new List<Route>();
            foreach (var updateArg in updateArgs)
            {
                if (updateArg is RouteMadeEventArgs routeMadeArgs)
                {
                    routes.Add(routeMadeArgs.Route);
                }
            }

            updatesHandler.HandleRoutesMade(routes);
            return false;
        }

        #endregion

        #region RouteMadeEventArgs class

        /// <summary>
        /// Used as a container to encapsulate a route
        /// while it's added to the update queue.
        /// </summary>
        public class RouteMadeEventArgs
        {
            private readonly Route _route;

            /// <summary>
            /// Initializes a new instance of the <see cref="RouteMadeEventArgs"/> class.
            /// </summary>
            /// <param name="route">The route.</param>
            public RouteMadeEventArgs(Route route)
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
