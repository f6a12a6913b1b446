/*
 * Extension helpers on IRoutingContext that decide whether a subscription can be mirrored by a
 * route, and then record it as a shadow route. An address counts for routing only when its domain
 * is known and carries the Routing layer flag. Recording uses one shared behaviour and the dest's
 * host id as the client id. Each outcome is traced at a matching level and then returned
 * unchanged.
 */
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.NetworkTypes;
using RoutingResult = PRIRORA.RoutingEngine.Result;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting {
    /// <summary>
    ///   Extensions for tracking dynamic dante subscriptions; to make a route for a dante dest pointing to a
    ///   dante source that it is dynamically subscribed to (if it is possible to do so).
    /// </summary>
    internal static class SubscriptionTracking {
        /// <summary>
        /// Passed as the second RoutingBehaviour argument. The behaviour is built once and reused
        /// for every subscription route recorded.
        /// </summary>
        private const bool onlyRouteEnds = true;

        private static readonly RoutingBehaviour SubscriptionRouteBehaviour = new RoutingBehaviour(FailurePolicy.InSignalOnly,
            onlyRouteEnds, false);

        /// <summary>
        /// Returns true only when both addresses are routing addresses and
        /// BitmapDesigner.RegisterTreeNode returns false for the pair. The checks stop at the first
        /// one that fails.
        /// </summary>
        public static bool CanMakeSubscriptionRoute(this IRoutingContext routingContext, Address sourceAddress, Address destAddress) {
            if (!routingContext.IsRoutingAddress(sourceAddress)) {
                return false;
            }

            if (!routingContext.IsRoutingAddress(destAddress)) {
                return false;
            }

            if (BitmapDesigner.RegisterTreeNode(routingContext, sourceAddress, destAddress)) {
                return false;
            }

            return true;
        }

        public static bool IsRoutingAddress(this IRoutingContext routingContext, Address address) {
            // An address with no domain is treated as not routable rather than as an error.
            var domain = routingContext.NetManager.Domains.GetDomain(address);
            if (domain == null) {
                return false;
            }

            return ((NetEntity)domain).Layers.HasBitFlag(Layers.Routing);
        }

        /// <summary>
        /// The host part of an address serves as the client id of subscription routes and is also
        /// passed in handler notifications.
        /// </summary>
        public static HostID GetHostId(Address address) {
            return address.HostID;
        }

        /// <summary>
        /// replacedRoute is whatever RecordShadowRoute reports. The result is returned as it is, so
        /// callers see the same value that was traced.
        /// </summary>
        public static RoutingResult MakeSubscriptionShadowRoute(this IRoutingContext routingContext, Address sourceAddress,
                                                      Address destAddress, out Route replacedRoute) {
            var trace = DanteRoutingTraceSource.Trace;

            var clientId = GetHostId(destAddress);

            var specifier = new AddressedRoutesSpecifier(sourceAddress, destAddress) {
                ClientId = clientId,
                Behaviour = SubscriptionRouteBehaviour
            };

            var result = routingContext.RoutingServer.RecordShadowRoute(specifier, Signals.Subscription, out replacedRoute);

            // AlreadyThere and AcceptedRouteButCouldNotNotify are traced at Information level,
            // FinishedOk only at Verbose, and any other value as an Error.
            switch (result) {
                case RoutingResult.AlreadyThere:
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "{0} Router already has route from {1} to {2}.", "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        sourceAddress, destAddress);
                    break;

                case RoutingResult.AcceptedRouteButCouldNotNotify:
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "{0} made equivalent Route {1} to {2} but Client could not be notified.", "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        sourceAddress, destAddress);
                    break;

                case RoutingResult.FinishedOk:
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        "{0} routed {1} to {2} OK.", "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        sourceAddress, destAddress);
                    break;

                default:
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "{0} failed routing {1} to {2}: {3}.", "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        sourceAddress, destAddress, result);
                    break;
            }

            return result;
        }
    }
}
