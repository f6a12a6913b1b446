/*
 * Extension helpers that decide whether a Dante subscription should be mirrored by a router route
 * and record that route as a shadow route in the router's routing server. ShouldMakeRoute requires
 * both addresses to be in a domain with the audio layer and not already routed to each other.
 * MakeSubscriptionShadowRoute builds a specifier aimed at the destination's host, records it for
 * the audio signal, logs the outcome at a level chosen by the result and returns that result
 * unchanged.
 */
namespace PRIRORA.DanteRouting
{
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;

    internal static class NetworkTracking
    {
        /// <summary>
        /// Shared by every shadow route recorded here, so all of them get the default failure
        /// policy and incremental replacement.
        /// </summary>
        private static readonly RoutingBehaviour ShadowRouteBehaviour = new RoutingBehaviour(
            FailurePolicy.Default, ReplaceMode.Incremental, true);

        public static bool ShouldMakeRoute(this Router router, Address source, Address dest)
        {
            if (!IsAudioDomainAddress(source))
            {
                return false;
            }

            if (!IsAudioDomainAddress(dest))
            {
                return false;
            }

            // An existing route between the pair means the subscription is already reflected, so
            // no second route is made.
            if (RouteDatabase.Instance.AreRoutedToEachOther(source, dest))
            {
                return false;
            }

            return true;
        }

        public static bool IsAudioDomainAddress(Address address)
        {
            var domain = NetManager.Instance.Domains.GetDomain(address);
            // An address in no known domain counts as non-audio, so ShouldMakeRoute rejects it.
            if (domain == null)
            {
                return false;
            }

            // A bit-flag test, so a domain carrying the audio layer together with other layers
            // still qualifies.
            return domain.Layers.HasBitFlag(Layers.Audio);
        }

        public static HostID GetClientId(Address address)
        {
            return address.HostID;
        }

        public static Result MakeSubscriptionShadowRoute(this Router router, Address source, Address dest, out Route route)
        {
            var trace = DanteRoutingTraceSource.Trace;

            // The client id comes from the destination, so the route is recorded for the host that
            // receives the audio.
            var hostID = GetClientId(dest);

            var specifier = new AddressedRoutesSpecifier(source, dest)
                                {
                                    ClientId = hostID,
                                    Behaviour = ShadowRouteBehaviour
                                };

            var result = router.RoutingServer.RecordShadowRoute(specifier, Signals.Audio, out route);

            // Only the log level differs by result: an equivalent existing route or an unnotified
            // client is informational, Ok is verbose, and any other value is an error.
            switch (result)
            {
                case Result.EquivalentRouteExists:
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "{0} Router already has route from {1} to {2}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        source,
                        dest);

                    break;

                case Result.NoRoutingClient:
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        source,
                        dest);

                    break;

                case Result.Ok:
                    trace.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "{0} routed {1} to {2} OK.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        source,
                        dest);

                    break;

                default:
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "{0} failed routing {1} to {2}: {3}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        source,
                        dest,
                        result);

                    break;
            }

            // Returned as is so callers can tally outcomes; route holds whatever RecordShadowRoute
            // set.
            return result;
        }
    }
}
