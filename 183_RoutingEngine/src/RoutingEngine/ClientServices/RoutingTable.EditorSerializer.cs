/*
 * Collects the routes of a run of route-unmade events and passes them to the session together.
 */
using PRIRORA.RoutingEngine;
using System.Collections.Generic;
namespace RoutingEngine.ClientServices {
    internal sealed class RouteUnmadeHandler : UpdateHandler {
        public RouteUnmadeHandler() {}
        public override bool SkipAfterRefresh => false;
        public override bool CanHandle(System.Type type) {
            return type == typeof(RouteUnmadeEvent);
        }
        /// <summary>
        /// Returns false, so a run of removed routes never causes later runs in the batch to be
        /// skipped.
        /// </summary>
        public override bool Handle(IEnumerable<object> items, VectorLayoutEditorSerializer session) {
            var routes = new List<Route>();
            foreach (var item in items) {
                if (item is RouteUnmadeEvent routeEvent) {
                    routes.Add(routeEvent.Route);
                }
            } 
            session.UnregisterDiskAndReplaceBuilder(routes);
            return false;
        }
        /// <summary>
        /// Differs from RouteMadeEvent only by type, which keeps made and unmade routes in separate
        /// runs.
        /// </summary>
        public class RouteUnmadeEvent {
            readonly Route route;
            public RouteUnmadeEvent(Route route) {
                this.route = route;
            }
            public Route Route => route;
        }
    }
} 
