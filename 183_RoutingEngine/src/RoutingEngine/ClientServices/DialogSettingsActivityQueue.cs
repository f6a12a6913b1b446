using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// <see cref="RoutingServer" />.<see cref="RoutingServer.RouteMade" />
    /// </summary>
    internal sealed class DialogSettingsActivityQueue : RoutingServerUpdatesProcessor
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public DialogSettingsActivityQueue()
        {
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.CanProcess" />
        /// </summary>
        public override bool CanProcess(Type updateType)
        {
            // Only RouteMadeUpdate records are taken; the batch also holds RouteUnmadeUpdate
            // records, which go to their own processor.
            return updateType == typeof (RouteMadeUpdate);
        }

        /// <summary><see cref="RoutingServerUpdatesProcessor.Process(System.Collections.Generic.IEnumerable{object},IHandlesRoutingServerUpdates)" /></summary>
        protected override bool Process(IEnumerable<object> updates, IHandlesRoutingServerUpdates handler)
        {
            // Routes are gathered in arrival order, so the handler sees the made routes of one run
            // in one call.
            var routes = new List<Route>();
            foreach (var update in updates)
            {
                var routeUpdate = update as RouteMadeUpdate;
                if (routeUpdate != null)
                {
                    routes.Add(routeUpdate.Route);
                }
            }

            handler.HandleRoutesMade(routes);

            // Always false. Route processors also ignore claims, so every run in a route batch is
            // handled.
            return false;
        }

        /// <summary>
        /// Record type to hold routing server updates (i.e. route mades).
        /// </summary>
        /// <remarks>To support batching, it is not possible to forward all args to batch in EventArgs - hence we need to
        /// define this new class.</remarks>
        public class RouteMadeUpdate
        {
            private readonly Route route;

            /// <summary>
            /// Initializes the instance.
            /// </summary>
            /// <param name="route">The route that has been made.</param>
            public RouteMadeUpdate(Route route)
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
