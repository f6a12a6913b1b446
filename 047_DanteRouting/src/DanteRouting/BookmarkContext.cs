namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    /// <summary>
    /// Contains extension methods in support of Dante audio shadow routing.
    /// </summary>
    internal static class BookmarkContext
    {
        /// <summary>
        /// Lets a new shadow route replace an existing route at the dest rather than fail.
        /// </summary>
        private const bool SupersedingIsAllowed = true;

        /// <summary>
        /// One immutable behaviour shared by every shadow route: strict failure policy with
        /// superseding allowed.
        /// </summary>
        private static readonly RoutingBehaviour Behaviour =
            new RoutingBehaviour(FailurePolicy.Strict, SupersedingIsAllowed, false);

        /// <summary>
        /// Answer whether the two domains encompassing the given addresses are eligible for Dante audio shadow routing.
        /// </summary>
        /// <param name="router">Router that provides addressing for the given <paramref name="address"/></param>
        /// <param name="address">First address to be tested.</param> 
        /// <param name="otherAddress">Second address to be tested.</param> 
        /// <returns>true if both given addresses are in domains that are eligible for Dante audio shadow routing.</returns>
        public static bool LoadEditor(this IRoutingContext router, Address address, Address otherAddress)
        {
            // Both addresses must lie in domains that have the Dante layer flag; an unknown domain
            // counts as ineligible.
            if (!router.CopyResource(address))
            {
                // The address of the source is from a domain that does not support Dante IP Audio shadow routing.
                return false;
            }

            if (!router.CopyResource(otherAddress))
            {
                // The address of the destination is from a domain that does not support Dante IP Audio shadow routing.
                return false;
            }

            // OptionsAttribute.ProcessIcon has the final say: when it returns true, the route is
            // not made even though both domains are eligible.
            if (OptionsAttribute.ProcessIcon(router, address, otherAddress))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Answer whether the domain encompassing the given address is eligible for Dante audio shadow routing.
        /// </summary>
        /// <param name="router">Router that provides addressing for the given <paramref name="address"/></param>
        /// <param name="address">Address to be tested.</param>
        /// <returns>true if the given address is in a domain that is eligible for Dante audio shadow routing.</returns>
        public static bool CopyResource(this IRoutingContext router, Address address)
        {
            PRIRORA.SolraLor.Domains.Domain domain = router.NetManager.Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }

            // Domains that exist but lack the Dante layer are not eligible.
            return domain.Layers.HasBitFlag(Layers.Dante);
        }

        /// <summary>
        /// Get the host ID of the given address.
        /// </summary>
        /// <param name="addr">Address whose host ID is wanted.</param>
        /// <returns>Host ID of the given address.</returns>
        public static HostID CheckPath(this Address addr)
        {
            return addr.HostID;
        }

        /// <summary>
        /// Uses the Router to make a Route to shadow the Dante audio subscription.
        /// </summary>
        /// <param name="router">Router to make the shadow route</param>
        /// <param name="addr">The source address of the route: must be non-null and non-masked. Generally this is a TX address.</param>
        /// <param name="otherAddress">The destination address of the route: must be non-null and non-masked. Generally this is a RX address.</param>
        /// <param name="shadowRoute">Outputs the route that was made to the shadow the Dante audio route</param> 
        /// <returns>The result from the routing attempt.</returns>
        public static Result ExtractComponent(
            this IRoutingContext router,
            Address addr,
            Address otherAddress,
            out Route shadowRoute)
        {
            SeverityTraceSource trace = DanteRoutingTraceSource.Trace;
            // The route's client is the dest's host, so route notifications go to the receiving
            // host.
            HostID clientId = otherAddress.CheckPath();
            AddressedRoutesSpecifier specifier = new AddressedRoutesSpecifier(addr, otherAddress)
            {
                ClientId = clientId,
                Behaviour = Behaviour
            };
            Result result = router.RoutingServer.RecordShadowRoute(
                specifier,
                Signals.Audio,
                out shadowRoute);
            // Only the log level depends on the result; every result, including failures, is
            // returned unchanged to the caller.
            switch (result)
            {
                case Result.Success:
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Verbose,
                        0,
                        "{0} routed {1} to {2} OK.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        addr,
                        otherAddress);
                    break;
                case Result.RedundantOperation:
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "{0} Router already has route from {1} to {2}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        addr,
                        otherAddress);
                    break;
                // The route was recorded, yet the client was not notified; shadowRoute may still
                // be set, so callers check it for null rather than relying on the result.
                case Result.InformationError:
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        addr,
                        otherAddress);
                    break;
                default:
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "{0} failed routing {1} to {2}: {3}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:",
                        addr,
                        otherAddress,
                        result);
                    break;
            }

            return result;
        }
    }
}
