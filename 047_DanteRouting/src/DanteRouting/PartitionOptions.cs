namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;

    internal static class PartitionOptions
    {
        /// <summary>
        /// WeakRoute is not read anywhere in this class.
        /// </summary>
        private const bool WeakRoute = true;
        /// <summary>
        /// Shadow routes are recorded with no failure policy; the two flags are passed to the
        /// RoutingBehaviour constructor as they stand.
        /// </summary>
        private static readonly RoutingBehaviour _shadowRouteBehaviour = new RoutingBehaviour(FailurePolicy.None, true, false);

        /// <summary>
        /// Checks that both addresses are present and that ConditionTable.ProcessPlugin does not rule out a route between them.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        /// <returns></returns>
        public static bool ReplaceControl(this IRoutingContext args, Address source, Address dest)
        {
            // Check that the source exists.
            if ( !LoadCondition(args, source) )
            {
                return false;
            }

            // Check that the destingation exists.
            if ( !LoadCondition(args, dest) )
            {
                return false;
            }

            // A true result from ProcessPlugin rules the route out, so it is inverted here.
            if ( ConditionTable.ProcessPlugin(args, source, dest) )
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// To check that a host/card is up and running.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool LoadCondition(this IRoutingContext args, Address source)
        {
            Domain domain = args.NetManager.Domains.GetDomain(source);
            if ( domain == null )
            {
                return false;
            }

            // A domain counts as up only if its layers include every bit of PresentationMask.
            return ((NetEntity)domain).Layers.HasBitFlag(Layers.PresentationMask);
        }

        public static HostID FormatLine(Address source)
        {
            return source.HostID;
        }
        
        /// <summary>
        /// Records a shadow audio route from source to dest.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="source">The address to route from</param>
        /// <param name="dest">The address to route to</param>
        /// <param name="route">The route that was recorded.</param>
        /// <returns></returns>
        public static Result CheckMenu(this IRoutingContext args,
                                           Address source,
                                           Address dest,
                                           out Route route)
        {
            var dt = DanteRoutingTraceSource.Trace;

            // The client id of the shadow route is the dest's host, so routes are grouped by the
            // receiving host.
            var clientId = FormatLine(dest);
            var spec = new AddressedRoutesSpecifier(source, dest) { ClientId = clientId, Behaviour = _shadowRouteBehaviour };
            var result = args.RoutingServer.RecordShadowRoute(spec, Signals.Audio, out route);

            switch ( result )
            {
                // An existing route to the dest is logged but still returned to the caller as the
                // result.
                case Result.DestAlreadyHasRoute:
                    dt.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        "{0} Router already has route from {1} to {2}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, dest);
                    break;
                // CloseSuccessful means the route was recorded but the client was not told; it is
                // not counted as failure here.
                case Result.CloseSuccessful:
                    dt.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, dest);
                    break;
                case Result.Success:
                    dt.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "{0} routed {1} to {2} OK.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, dest);
                    break;
                default:
                    dt.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "{0} failed routing {1} to {2}: {3}.",
                        "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, dest, result);
                    break;
            }

            return result;
        }

    }
}
