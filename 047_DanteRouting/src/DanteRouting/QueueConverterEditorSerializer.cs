using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Extension to add a route from a <see cref="Source"/> to a <see cref="Destination"/>.
    /// </summary>
    internal static class QueueConverterEditorSerializer
    {
        /// <summary>
        /// Kept beside the behaviour below so both name the same replace mode; the behaviour is
        /// built with the enum directly, so changing this constant alone changes nothing.
        /// </summary>
        private const ReplaceMode ShadowReplaceMode = ReplaceMode.DisconnectAll;

        /// <summary>
        /// One shared instance for every shadow route: failures are reported rather than ignored,
        /// and a new route disconnects whatever already feeds the destination.
        /// </summary>
        private static readonly RoutingBehaviour ShadowRouteBehaviour = new RoutingBehaviour(
            FailurePolicy.ReportFailure,
            ReplaceMode.DisconnectAll,
            false);

        /// <summary>
        /// Determines whether a shadow route should be made
        /// from a <see cref="Source"/> to a <see cref="Destination"/>
        /// given by each equivalent's respective <see cref="Address"/>:
        /// both must lie in the control layer and the route database
        /// must not already hold the route.
        /// </summary>
        /// <param name="router">
        /// This router (usually Android client's <see cref="Router"/>).
        /// </param>
        /// <param name="source">
        /// Specifies the client source from which to create a shadow route.</param>
        /// <param name="destination">
        /// is the new shadow destination for the shadow route.</param>
        /// <returns><c>true</c> if the shadow route should be made.</returns>
        public static bool PublishSelection(this Router router, Address source, Address destination)
        {
            // Checks run cheapest first; the route database is only queried once both addresses
            // are known to be in the control layer.
            if (!UncheckStream(source)) {
                return false;
            }

            if (!UncheckStream(destination)) {
                return false;
            }

            // An existing route means no shadow route is wanted, so the answer is false even
            // though both ends qualify.
            if (OutlineProviderEditorSerializer.ChangeProcess(RouteDatabase.Instance, source, destination)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the given address references
        /// the proxy domain.
        /// </summary>
        /// <param name="address">
        /// The address to check.
        /// </param>
        /// <returns>
        /// <c>true</c> if the address is the proxy domain's address.
        /// </returns>
        public static bool UncheckStream(Address address)
        {
            // An address with no known domain counts as outside the control layer rather than
            // raising an error.
            Domain domain = NetManager.Instance.Domains.GetDomain(address);
            if (domain == null) {
                return false;
            }

            // The domain may sit in several layers at once; any domain whose flags include Control
            // passes.
            return domain.Layers.HasBitFlag(Layers.Control);
        }

        /// <summary>
        /// Figures out the client ID to use registering a shadow
        /// route to a client's shadow destination from the address
        /// of the dest.
        /// This is currently a bit fragile: we assume the clients
        /// always have the same Host IDs as the domain they run in
        /// in the Tempest Control domain.
        /// What we really want to do is to set the Client ID to
        /// to the ID of the other desk (the other TCD may not even
        /// have a client ID).
        /// But we can't get that since all the APIs are event
        /// driven and we are in a query set up to store static
        /// cross fade routes, so there's no other desk.
        /// </summary>
        /// <param name="destination">
        /// The address of the destination where this shadow route will terminate.
        /// </param>
        /// <returns>
        /// The client ID to use setting up a shadow route.
        /// </returns>
        public static HostID LoadMenu(Address destination)
        {
            // The client ID is simply the destination's host ID, so two destinations on one host
            // share a client ID.
            return destination.HostID;
        }

        /// <summary>
        /// Makes corresponding active shadow routing rules
        /// from a <see cref="Source"/> to a <see cref="Destination"/>
        /// by specifying each equivalent's respective <see cref="Address"/>.
        /// </summary>
        /// <param name="router">
        /// The router for which this connection request is being made.
        /// </param>
        /// <param name="source">
        /// Specifies the client source from which to create a shadow route.</param>
        /// <param name="destination">
        /// is the new shadow destination for the shadow route.</param>
        /// <param name="route">
        /// If successful, on exit the referenced <see cref="Route"/> will
        /// identify the resulting route.
        /// </param>
        /// <returns><c>true</c> if the operation was successful.</returns>
        public static Result GenerateAssembly(this Router router, Address source, Address destination, out Route route)
        {
            SeverityTraceSource trace = DanteRoutingTraceSource.Trace;
            HostID clientId = LoadMenu(destination);

            // The client ID and behaviour must be set before recording, since the routing server
            // reads them from the specifier.
            AddressedRoutesSpecifier specifier = new AddressedRoutesSpecifier(source, destination)
            {
                ClientId = clientId,
                Behaviour = ShadowRouteBehaviour
            };

            // On failure the route out parameter should not be relied on; callers need to check
            // the returned result first.
            Result result = router.RoutingServer.RecordShadowRoute(
                specifier,
                Signals.LocalRoute,
                out route);

            // Only the trace level differs per outcome; every result, including failures, is
            // returned unchanged to the caller.
            switch (result) {
                // A route that already exists is logged as information, not as an error, because
                // the wanted state is already in place.
                case Result.RouteAlreadyExists:
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "{0} Router already has route from {1} to {2}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        source,
                        destination);
                    break;
                // The route exists but the client was not told, so this is logged as information
                // and not treated as a failure here.
                case Result.RouteMadeIncompletely:
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        source,
                        destination);
                    break;
                case Result.Success:
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Verbose,
                        0,
                        "{0} routed {1} to {2} OK.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        source,
                        destination);
                    break;
                default:
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "{0} failed routing {1} to {2}: {3}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        source,
                        destination,
                        result);
                    break;
            }

            return result;
        }
    }
}
