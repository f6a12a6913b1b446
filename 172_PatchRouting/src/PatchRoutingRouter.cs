/*
 * Applies a batch of requested patch routes against the RouteDatabase. ApplyRoutes works out which
 * existing routes to take down and which new routes to make. RemoveRoutes then unmakes the old
 * routes one at a time, and MakeRoutes sends all new routes to the routing server in one
 * AddressedRoutesSpecifier. Within a batch, a later request for a destination replaces an earlier
 * one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.PatchRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
	internal class PatchRoutingRouter
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("PatchRoutingRouter", SourceLevels.Warning);
        private static readonly RoutingBehaviour RouteBehaviour = new RoutingBehaviour(FailurePolicy.PersistData, ReplaceMode.AlwaysReplaceRouting, false);

        public void ApplyRoutes(List<RouteSpecification> routes)
        {
            var routesToRemove = new List<RouteSpecification>();
            var routesToMake = new List<RouteSpecification>();
            foreach (var route in routes)
            {
                var matcher = new DestinationMatcher
                {
                    route = route
                };
                // Only the first route to or from the destination is considered.
                var existingRoute = RouteDatabase.Instance.GetRoutesToOrFrom(matcher.route.DestAddress).FirstOrDefault();
                if (existingRoute != null)
                {
                    // A fully masked source means clear: the existing route is scheduled for
                    // removal and nothing is made. When no route exists there, such a request
                    // falls through to the make list like any other.
                    if (matcher.route.SourceAddress.IsFullyMasked)
                    {
                        routesToRemove.Add(new RouteSpecification(existingRoute.Source.Address, existingRoute.Destination.Address));
                        continue;
                    }

                    // The requested route is already in place, so any pending make for this
                    // destination and any pending removal of this existing route are dropped. For
                    // example, an earlier request in the batch that changed this destination is
                    // undone.
                    if (existingRoute.UsesAddress(matcher.route.SourceAddress))
                    {
                        routesToMake.RemoveAll(matcher.Matches);
                        routesToRemove.RemoveAll(r => r.SourceAddress.Equals(existingRoute.Source.Address) && r.DestAddress.Equals(existingRoute.Destination.Address));
                        continue;
                    }
                    routesToRemove.Add(new RouteSpecification(existingRoute.Source.Address, existingRoute.Destination.Address));
                }
                // Clashes are checked by destination only. For example, A→D then B→D with nothing
                // existing drops A→D with a warning and keeps B→D.
                var clashingRoute = routesToMake.FirstOrDefault(new Func<RouteSpecification, bool>(matcher.Matches));
                if (clashingRoute != null)
                {
                    routesToMake.Remove(clashingRoute);
                    PatchRoutingRouter.Log.TraceEvent(TraceEventType.Warning, 0,
                        "Not making route from {0} to {1} because it clashes with another new route.",
                        clashingRoute.SourceAddress, clashingRoute.DestAddress);
                }
                routesToMake.Add(matcher.route);
            }
            // Removals run first so that destinations are freed before the replacement routes are
            // made.
            RemoveRoutes(routesToRemove);
            MakeRoutes(routesToMake);
        }

        private static void RemoveRoutes(List<RouteSpecification> routes)
        {
            foreach (var routeSpecification in routes)
                Router.Instance.RoutingServer.UnmakeRoutes(routeSpecification.SourceAddress,
                    routeSpecification.DestAddress, "patch routing");
        }
        private static void MakeRoutes(List<RouteSpecification> routes)
        {
            // The source and destination sequences come from the same list in the same order, so
            // the nth source pairs with the nth destination. The selector delegates are created
            // once and cached in the static fields.
            var routesSpecifier = new AddressedRoutesSpecifier(routes.Select(PatchRoutingRouter.AddressSelectors.SourceSelector ?? (PatchRoutingRouter.AddressSelectors.SourceSelector = new Func<RouteSpecification, Address>(PatchRoutingRouter.AddressSelectors.Instance.GetSource))),
                routes.Select(PatchRoutingRouter.AddressSelectors.DestinationSelector ?? (PatchRoutingRouter.AddressSelectors.DestinationSelector = new Func<RouteSpecification, Address>(PatchRoutingRouter.AddressSelectors.Instance.GetDestination)))) {
                Behaviour = RouteBehaviour, ClientId = NetManager.Instance.LocalId
            };
            Router.Instance.RoutingServer.MakeRoutes(routesSpecifier);
        }

        [Serializable]
        private sealed class AddressSelectors
        {
            public static readonly AddressSelectors Instance = new AddressSelectors();
            public static Func<RouteSpecification, Address> SourceSelector;
            public static Func<RouteSpecification, Address> DestinationSelector;

            internal Address GetSource(RouteSpecification route) => route.SourceAddress;

            internal Address GetDestination(RouteSpecification route) => route.DestAddress;
        }

        private sealed class DestinationMatcher
        {
            public RouteSpecification route;

            /// <summary>
            /// Compares destinations only, so routes from different sources to the same destination
            /// count as matching.
            /// </summary>
            internal bool Matches(RouteSpecification other) => other.DestAddress.Equals(this.route.DestAddress);
        }
    }
}
