/*
 * Applies a batch of source-to-destination route requests against the current route database.
 * PublishSelection sorts each request into routes to remove and routes to make. All removals are
 * then sent one by one, followed by all new routes as a single request. A fully masked source
 * clears the destination's existing route instead of replacing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PatchRouting
{
    class WindowManagerEditorSerializer
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PatchRoutingRouter", SourceLevels.Warning);
        /// <summary>
        /// Shared by every batch sent from MakeRoutes: failure policy PersistData and replace mode
        /// RemoveExisting.
        /// </summary>
        private static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.PersistData, ReplaceMode.RemoveExisting, false);

        public void PublishSelection(List<ImageTreeEditorSerializer> routeSpecifications)
        {
            var routesToRemove = new List<ImageTreeEditorSerializer>();
            var routesToMake = new List<ImageTreeEditorSerializer>();
            foreach (var specification in routeSpecifications)
            {
                // Only the first route found to or from the destination is considered.
                var existingRoute = RouteDatabase.Instance.GetRoutesToOrFrom(specification.DestAddress).FirstOrDefault();
                if (existingRoute != null)
                {
                    // The existing route is removed and nothing new is made for this destination.
                    // Without an existing route, a masked request falls through and is queued like
                    // any other.
                    if (specification.SourceAddress.IsFullyMasked)
                    {
                        routesToRemove.Add(new ImageTreeEditorSerializer(
                            existingRoute.Source.Address,
                            existingRoute.Destination.Address));
                        continue;
                    }

                    // The request is already satisfied, so nothing is removed or queued.
                    if (existingRoute.UsesAddress(specification.SourceAddress))
                    {
                        //All sources and dest accounted for in existing route
                        continue;
                    }

                    routesToRemove.Add(new ImageTreeEditorSerializer(
                        existingRoute.Source.Address,
                        existingRoute.Destination.Address));
                }

                // Among new requests for the same destination the later one wins. For A to D
                // followed by B to D, A is dropped with a warning and B is queued.
                var clashingRoute = routesToMake.FirstOrDefault(pending => pending.DestAddress.Equals(specification.DestAddress));
                if (clashingRoute != null)
                {
                    routesToMake.Remove(clashingRoute);
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Not making route from {0} to {1} because it clashes with another new route.", clashingRoute.SourceAddress, clashingRoute.DestAddress);
                }
                routesToMake.Add(specification);
            }

            // Removals are sent before the batch make.
            UnmakeRoutes(routesToRemove);
            MakeRoutes(routesToMake);
        }

        private static void UnmakeRoutes(List<ImageTreeEditorSerializer> routes)
        {
            foreach (var route in routes)
            {
                // Each removal is a separate call using the exact addresses recorded from the
                // existing route.
                Router.Instance.RoutingServer.UnmakeRoutes(route.SourceAddress, route.DestAddress);
            }
        }

        private static void MakeRoutes(List<ImageTreeEditorSerializer> routes)
        {
            // Sources and destinations are passed as two parallel sequences, so routes are paired
            // by position. An empty list still sends a request with empty sequences.
            var specifier =
                new AddressedRoutesSpecifier(
                    routes.Select(route => route.SourceAddress),
                    routes.Select(route => route.DestAddress))
                {
                    Behaviour = routingBehaviour,
                    ClientId = NetManager.Instance.LocalId
                };

            Router.Instance.RoutingServer.MakeRoutes(specifier);
        }
    }
}
