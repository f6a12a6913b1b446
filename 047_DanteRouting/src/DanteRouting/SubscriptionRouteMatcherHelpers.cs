using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Extension methods to simplify route checking a bit.
    /// </summary>
    internal static class SubscriptionRouteMatcherHelpers
    {
        /// <summary>
        /// Flag passed to the subscription routing behaviour.
        /// </summary>
        private const bool StreamNetworkSubnet = true;

        /// <summary>
        /// The routing behaviour we need to satisfy our criteria here.
        /// </summary>
        private static readonly RoutingBehaviour SubscriptionRoutingBehaviour = new RoutingBehaviour(
            FailurePolicy.RemoveConflictingLowerLayer, StreamNetworkSubnet, false);

        /// <summary>
        /// Determine if a subscription route from <paramref name="sourceAddr"/> to
        /// <paramref name="destAddr"/> should be made.
        /// </summary>
        /// <param name="ctx">Routing context to check against.</param>
        /// <param name="sourceAddr">Source address of the route.</param>
        /// <param name="destAddr">Destination address of the route.</param>
        /// <returns>True if both ends are valid routing targets and the route may be made, otherwise false.</returns>
        public static bool CanRouteSubscription(this IRoutingContext ctx, Address sourceAddr, Address destAddr)
        {
            // Both ends must be known domains on the device layer before the final check.
            if (!IsRoutingTarget(ctx, sourceAddr)) return false;
            if (!IsRoutingTarget(ctx, destAddr)) return false;
            if (SymbolCollection.CloseActivator(ctx, sourceAddr, destAddr)) return false;
            return true;
        }

        /// <summary>
        /// Determine if the specified <see cref="Address"/> is something we want to try to route to.
        /// </summary>
        /// <param name="ctx">Routing context whose domains are searched.</param>
        /// <param name="address">Address to test to determine if it's a valid routing target.</param>
        /// <returns>True if it is a valid routing target, otherwise false.</returns>
        public static bool IsRoutingTarget(this IRoutingContext ctx, Address address)
        {
            var add = ctx.NetManager.Domains.GetDomain(address);
            if (add == null) return false;
            // Domains lacking the Device layer flag are never routing targets.
            return add.Layers.HasBitFlag(Layers.Device);
        }

        /// <summary>
        /// Get the HostID of the specified <see cref="Address"/>.
        /// </summary>
        /// <param name="address">Address to get a <see cref="HostID"/> for.</param>
        /// <returns>The <see cref="HostID"/> of the address.</returns>
        public static HostID GetHostId(Address address)
        {
            return address.HostID;
        }

        /// <summary>
        /// Make a subscription <see cref="Route"/> -- a "shadow route" --
        /// in the Router from the specified <paramref name="srcAddr"/> to the <paramref name="destAddr"/>.
        /// </summary>
        /// <param name="ctx">Routing context whose routing server records the route.</param>
        /// <param name="srcAddr">Source IP address to make the routes from.</param>
        /// <param name="destAddr">Destination IP address to make the routes to.</param>
        /// <param name="newRoute">The route that was recorded.</param>
        /// <returns>The Result of applying the changes to the Router to setup the route.</returns>
        public static Result MakeSubscriptionShadowRoute(
            this IRoutingContext ctx, Address srcAddr, Address destAddr, out Route newRoute)
        {
            var trace = DanteRoutingTraceSource.Trace;

            var destHostId = GetHostId(destAddr);
            // The dest host owns the route, and the shared behaviour removes conflicting
            // lower-layer routes.
            var addressedRoutesSpecifier = new AddressedRoutesSpecifier(srcAddr, destAddr)
                                           {
                                               ClientId = destHostId, Behaviour = SubscriptionRoutingBehaviour
                                           };
            var setResult = ctx.RoutingServer.RecordShadowRoute(addressedRoutesSpecifier, Signals.Audio, out newRoute);
            switch (setResult)
            {
                // AlreadyExists and Incomplete are traced as information, not errors, but the raw
                // result is still returned to the caller.
                case Result.AlreadyExists:
                    // Hardly successful, but not an error...
                    trace.TraceEvent(TraceEventType.Information, 0, "{0} Router already has route from {1} to {2}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", srcAddr, destAddr);
                    break;
                case Result.Incomplete:
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", srcAddr, destAddr);
                    break;
                case Result.OK:
                    trace.TraceEvent(TraceEventType.Verbose, 0, "{0} routed {1} to {2} OK.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", srcAddr, destAddr);
                    break;
                default:
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "{0} failed routing {1} to {2}: {3}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", srcAddr, destAddr, setResult);
                    break;
            }


            return setResult;

        }
    }
}
