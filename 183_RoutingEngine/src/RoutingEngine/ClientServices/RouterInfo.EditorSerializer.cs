/*
 * Collects the routes of a run of route-made events and hands them to the session in one call.
 */
using PRIRORA.RoutingEngine;
using System.Collections.Generic;
namespace RoutingEngine.ClientServices {
    internal sealed class RouteMadeHandler : UpdateHandler {
        public RouteMadeHandler() {}
        /// <summary>
        /// False means a route-made run is handled even after a refresh earlier in the batch.
        /// </summary>
        public override bool SkipAfterRefresh => false;
        public override bool CanHandle(System.Type type) {
            return type == typeof(RouteMadeEvent);
        }
        public override bool Handle(IEnumerable<object> items, VectorLayoutEditorSerializer session) {
            var routes = new List<Route>();
            foreach (var item in items) {
                if (item is RouteMadeEvent routeEvent) {
                    routes.Add(routeEvent.Route);
                }
            } 
            session.DisconnectConnectionAndReplaceBuilder(routes);
            return false;
        }
        /// <summary>
        /// Wraps a Route so route-made events get their own runtime type for grouping in Dispatch.
        /// </summary>
        public class RouteMadeEvent {
            readonly Route route;
            public RouteMadeEvent(Route route) {
                this.route = route;
            }
            public Route Route => route;
        }
    }
} 
