using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;


namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Provides functions for making <see cref="Route"/>s between <see cref="Address">Addresses</see> which represent source and destination audio.
    /// </summary>
    static class ShadowRouteMaker
    {
        #region Static Fields & Properties

        /// <summary>
        /// One behaviour is shared by every shadow route this class records, so all of them get the
        /// same failure and replace settings.
        /// </summary>
        private static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.Abort, 
                                                                                ReplaceMode.All, true);

        #endregion
        #region Public methods

        /// <summary>
        /// Evaluates whether the specified two <see cref="Address"/>es are routable, without restriction to streams used.
        /// </summary>
        /// <param name="router">Source route database.</param>
        /// <param name="source">The test source.</param>
        /// <param name="destination">The test destination.</param>
        /// <returns>Whether both addresses are local and not yet routed to each other.</returns>
	    public static bool ShouldRoute(this Router router, Address source, Address destination)
        {
            // Both ends must be in a local domain, and the pair must not already be routed, for a
            // new shadow route to be needed.
            if (!IsInLocalDomain(source))
            {
                return false;
            }

            if (!IsInLocalDomain(destination))
            {
                return false;
            }

            if (RouteDatabase.Instance.AreRoutedToEachOther(source, destination))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Checks whether an Address is within a local Domain.
        /// </summary>
        /// <param name="address">The source <see cref="Address"/> to check.</param>
        /// <returns>Whether or not the address is within the local Domain.</returns>
        public static bool IsInLocalDomain(Address address)
        {
            var domain = NetManager.Instance.Domains.GetDomain(address);
            if (domain == null) return false;
            // A domain counts as local only if it carries the Io layer flag. An
            // address with no domain is never local.
            return domain.Layers.HasBitFlag(Layers.Io);
        }


        /// <summary>
        /// Gets the <see cref="HostID"/> for the node with the specifed address.
        /// </summary>
        /// <param name="address">The source address that identifies the node.</param>
        /// <returns>The identifier for the node.</returns>
        public static HostID GetHostId(Address address)
        {
            return address.HostID;
        }


        /// <summary>
        /// Makes a shadow Route from a given source Address to a given destination address.
        /// </summary>
        /// <param name="router">Source route database object.</param>
        /// <param name="source">The source address to create a shadow route from.</param>
        /// <param name="destination">The destination address to create a shadow route to.</param>
        /// <param name="route">Unless return value is a failure, Route object representing new shadow route or route that already existed.</param>
        /// <returns>Result of attempting to make the shadow Route.</returns>
        public static Result MakeSubscriptionShadowRoute(this Router router,
           Address source, Address destination, out Route route)
        {
            var trace = DanteRoutingTraceSource.Trace;

            // The destination's host is recorded as the client that owns the shadow route.
            var clientId = GetHostId(destination);

            var specifier = new AddressedRoutesSpecifier(source, destination) { ClientId = clientId, Behaviour = routingBehaviour };

            var result = router.RoutingServer.RecordShadowRoute(specifier, Signals.Audio, out route);

            switch (result)
            {
                // Already-existing routes and failed client notification are logged at information
                // level, not as errors, and their result is still returned to the caller.
                case Result.DuplicateRoute:
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "{0} Router already has route from {1} to {2}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, destination);
                    break;
                case Result.UnknownClient:
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, destination);
                    break;
                default:
                    // Success falls into the default branch, so every other unlisted result is
                    // logged as an error.
                    if (result == Result.Ok)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0,
                            "{0} routed {1} to {2} OK.",
                            "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, destination);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "{0} failed routing {1} to {2}: {3}.",
                            "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                            source, destination, result);
                    }
                    break;
            }
            return result;
        }
        #endregion
    }
}
