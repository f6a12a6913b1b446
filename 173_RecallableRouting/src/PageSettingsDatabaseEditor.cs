/*
 * Applies a batch of route specifications against the shared Router. EnableQueue first decides
 * which existing routes to break and which new routes to make. It then unmakes every queued old
 * route before making all new routes in one request, so a destination is cleared before it is
 * reassigned.
 */
namespace RecallableRouting
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    internal class PageSettingsDatabaseEditor
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RecallableRoutingRouter", SourceLevels.Warning);
        private static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.LeaveTemporaryDestinationRoute, false, false);

        public void EnableQueue(List<ActivatorScopeDatabaseEditor> routeSpecs)
        {
            List<ActivatorScopeDatabaseEditor> routeSpecsToMake = new List<ActivatorScopeDatabaseEditor>();
            List<ActivatorScopeDatabaseEditor> verifiedRouteSpecs = new List<ActivatorScopeDatabaseEditor>();

            foreach (ActivatorScopeDatabaseEditor spec in routeSpecs)
            {
                // Only the first route returned for the destination is considered.
                Route destRoute = Router.Instance.Routes.GetRoutesToOrFrom(spec.DestAddress).FirstOrDefault();

                // If the destination is already routed to a different source, remove the current route.
                // However, if a wildcard source is specified, remove the current route and wildcard route.
                if (destRoute != null)
                {
                    if (spec.SourceAddress.IsFullyMasked)
                    {
                        // A fully masked source makes no new route. The continue skips adding the
                        // spec, so the destination is only cleared.
                        routeSpecsToMake.Add(new ActivatorScopeDatabaseEditor(destRoute.Source.Address, destRoute.Destination.Address)); // Inserts break into current
                        continue;
                    }

                    if (destRoute.UsesAddress(spec.SourceAddress))
                    {
                        continue; // Source was already present in the route. Nothing to do.
                    }

                    routeSpecsToMake.Add(new ActivatorScopeDatabaseEditor(destRoute.Source.Address, destRoute.Destination.Address)); // Inserts break into current
                }

                // Specs with the same destination keep the later one. For example, with A→X then
                // B→X, A→X is removed and traced as a warning, and only B→X is made.
                ActivatorScopeDatabaseEditor duplicateDest = verifiedRouteSpecs.FirstOrDefault(verified => verified.DestAddress.Equals(spec.DestAddress));
                if (duplicateDest != null) // Can't make two routes to the same destination
                {
                    verifiedRouteSpecs.Remove(duplicateDest);
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Not making route from {0} to {1} because it clashes with another new route.", duplicateDest.SourceAddress, duplicateDest.DestAddress);
                }

                verifiedRouteSpecs.Add(spec);
            }

            // The breaks run before the makes, so a destination freed here can be reused by the
            // new routes.
            UnmakeRoutes(routeSpecsToMake);
            MakeRoutes(verifiedRouteSpecs);
        }

        private static void UnmakeRoutes(List<ActivatorScopeDatabaseEditor> routeSpecs)
        {
            foreach (ActivatorScopeDatabaseEditor spec in routeSpecs)
            {
                Router.Instance.RoutingServer.UnmakeRoutes(spec.SourceAddress, spec.DestAddress);
            }
        }

        private static void MakeRoutes(List<ActivatorScopeDatabaseEditor> routeSpecs)
        {
            // Sources and destinations are passed as two parallel sequences. The item at position
            // i in each list forms one route.
            AddressedRoutesSpecifier newRoutes = new AddressedRoutesSpecifier(routeSpecs.Select(spec => spec.SourceAddress), routeSpecs.Select(spec => spec.DestAddress));
            // Every batch shares this one static behaviour, which uses the
            // LeaveTemporaryDestinationRoute failure policy.
            newRoutes.Behaviour = routingBehaviour;
            newRoutes.ClientId = NetManager.Instance.LocalId;

            Router.Instance.RoutingServer.MakeRoutes(newRoutes);
        }
    }
}
