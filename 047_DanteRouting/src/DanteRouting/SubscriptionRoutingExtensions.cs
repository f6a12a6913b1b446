/*
 * Provides the extension helpers that SubscriptionRouteMatcher calls on the routing context. They
 * check whether two addresses may be routed, read the client id out of an address, and record a
 * subscription shadow route for audio. A route is allowed only when both endpoint domains carry
 * the Signal layer and StreamConverter.HideEmulator does not return true for the pair. Every
 * shadow route shares one RoutingBehaviour instance and uses the dest's host as its client id.
 */
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    internal static class SubscriptionRoutingExtensions
    {
        private const bool DefaultBehaviourFlag = true;
        private static readonly RoutingBehaviour ShadowRouteBehaviour
            = new RoutingBehaviour(FailurePolicy.RouteDoNotTake, DefaultBehaviourFlag, false);

        /// <summary>
        /// The method returns false at the first failing check, so HideEmulator is consulted only
        /// when both domains carry signals.
        /// </summary>
        public static bool CanMakeRoute(this IRoutingContext routingContext, Address sourceAddress, Address destAddress)
        {
            if (!routingContext.DomainCarriesSignals(sourceAddress))
            {
                return false;
            }

            if (!routingContext.DomainCarriesSignals(destAddress))
            {
                return false;
            }

            if (StreamConverter.HideEmulator(routingContext, sourceAddress, destAddress))
            {
                return false;
            }

            return true;
        }

        public static bool DomainCarriesSignals(this IRoutingContext routingContext, Address address)
        {
            // An address with no known domain counts as carrying no signals, which also makes
            // CanMakeRoute refuse it.
            Domain domain = routingContext.NetManager.Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }

            // Layers is a flag set, so other layers may be present alongside Signal and still
            // pass.
            return domain.Layers.HasBitFlag(Layers.Signal);
        }

        /// <summary>
        /// The client is identified by the address's HostID, so routes toward different addresses
        /// on the same host share one client id.
        /// </summary>
        public static HostID GetClientId(Address address)
        {
            return address.HostID;
        }

        public static Result MakeSubscriptionShadowRoute(
            this IRoutingContext routingContext, Address sourceAddress, Address destAddress,
            out Route route)
        {
            SeverityTraceSource trace = DanteRoutingTraceSource.Trace;
            HostID clientId = GetClientId(destAddress);
            var routesSpecifier = new AddressedRoutesSpecifier(sourceAddress, destAddress)
            {
                ClientId = clientId,
                Behaviour = SubscriptionRoutingExtensions.ShadowRouteBehaviour
            };
            // RecordShadowRoute sets route. SubscriptionRouteMatcher treats a non-null value as
            // the route that was replaced.
            Result result = routingContext.RoutingServer.RecordShadowRoute(
                routesSpecifier, Signals.Audio, out route);
            // Only the tracing differs by result, and the result is returned unchanged.
            // RouteAlreadyMade and ShadowRouteRecorded are logged at Information, OK at Verbose,
            // and any other result at Error with its value included.
            switch (result)
            {
                case Result.RouteAlreadyMade:
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                "{0} Router already has route from {1} to {2}.",
                                "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", sourceAddress,
                                destAddress);
                    break;

                case Result.ShadowRouteRecorded:
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                                "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", sourceAddress,
                                destAddress);
                    break;

                default:
                    if (result == Result.OK)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                    "{0} routed {1} to {2} OK.",
                                    "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", sourceAddress,
                                    destAddress);
                    }
                    else
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                    "{0} failed routing {1} to {2}: {3}.",
                                    "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", sourceAddress,
                                    destAddress, result);
                    }

                    break;
            }

            return result;
        }
    }
}
