/*
 * Preserves dual-domain routes across a configuration change. CacheRoutes snapshots the reported
 * routes as source and destination address lists, and RemakeRoutes asks the routing server to make
 * them again and then forgets the snapshot. The configuration handler calls these in that order,
 * before and after each change.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LiveDanteExpansionRoutesRemaker :
        ILiveDanteExpansionInitComponent
    {
        private readonly RoutingServer routingServer;
        private readonly LdeDeviceDualDomainRoutesReporter routesReporter;

        [ImportingConstructor]
        private LiveDanteExpansionRoutesRemaker(RoutingServer routingServer,
            LdeDeviceDualDomainRoutesReporter routesReporter,
            LiveDanteExpansionDualDomainConfigurationProvider configurationProvider)
        {
            this.routingServer = routingServer;
            this.routesReporter = routesReporter;
        }

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker",
                SourceLevels.All);

        private DateTime routesCachedAt;

        private AddressedRoutesSpecifier cachedRoutes;

        internal void CacheRoutes()
        {
            var routes = routesReporter.Routes;
            // Null or empty routes leave any earlier snapshot and timestamp unchanged.
            if (routes == null || routes.Count == 0)
                return;
            // Sources and destinations come from the same route list in the same order, so their
            // positions line up.
            cachedRoutes = new AddressedRoutesSpecifier(
                routes.Select(route => route.Source.Address),
                routes.Select(route => route.Destination.Address));
            // Local time of the snapshot, used only in the trace text when the routes are remade.
            routesCachedAt = DateTime.Now;
            Tracer.TraceEvent(TraceEventType.Information, 0,
                "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.",
                routes.Count);
        }

        internal void RemakeRoutes()
        {
            // Returns unless a snapshot is pending from an earlier CacheRoutes call.
            if (cachedRoutes == null)
                return;
            var description = $"dual-domain routes across LDE following change of VTL/DDR configuration at {routesCachedAt}.";
            Tracer.TraceEvent(TraceEventType.Start, 0, "Starting to remake " + description);
            routingServer.MakeRoutes(cachedRoutes);
            Tracer.TraceEvent(TraceEventType.Stop, 0, "Finished remaking " + description);
            // Cleared only after MakeRoutes returns, so if it throws, the snapshot stays pending
            // for the next call.
            cachedRoutes = null;
        }
    }
}
