using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// <see cref="RoutingServer" />.<see cref="RoutingServer.RouteUnmade" />
    /// </summary>
    internal sealed class ServerScopeActivityQueue : RoutingServerUpdatesProcessor
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public ServerScopeActivityQueue()
        {
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.CanProcess" />
        /// </summary>
        public override bool CanProcess(Type updateType)
        {
            // Matches only RouteUnmadeUpdate, so made and unmade runs stay in separate calls and
            // keep their order.
            return updateType == typeof (RouteUnmadeUpdate);
        }

        /// <summary><see cref="RoutingServerUpdatesProcessor.Process(System.Collections.Generic.IEnumerable{object},IHandlesRoutingServerUpdates)" /></summary>
        protected override bool Process(IEnumerable<object> updates, IHandlesRoutingServerUpdates handler)
        {
            var routes = new List<Route>();
            foreach (var update in updates)
            {
                var routeUpdate = update as RouteUnmadeUpdate;
                if (routeUpdate != null)
                {
                    routes.Add(routeUpdate.Route);
                }
            }

            // The handler is called even for an empty list.
            handler.HandleRoutesUnmade(routes);

            // Always false; unmade routes never stop later runs in the batch.
            return false;
        }

        /// <summary>
        /// Record type to hold routing server updates (i.e. route unmades).
        /// </summary>
        /// <remarks>To support batching, it is not possible to forward all args to batch in EventArgs - hence we need to
        /// define this new class.</remarks>
        public class RouteUnmadeUpdate
        {
            private readonly Route route;

            /// <summary>
            /// Initializes the instance.
            /// </summary>
            /// <param name="route">The route that has been unmade.</param>
            public RouteUnmadeUpdate(Route route)
            {
                this.route = route;
            }

            /// <summary>
            /// Gets the route
            /// </summary>
            public Route Route
            {
                get {return route;}
            }
        }
    }
}
