/*
 * Captures the source and destination addresses of the currently reported dual-domain routes, then
 * later asks the routing server to make those routes again. CacheRoutes must run before
 * RemakeRoutes, and each cache is used once.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.Utils;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// The shared creation policy gives one instance per container, so routes cached by CacheRoutes
    /// are seen by a later RemakeRoutes call.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    sealed class LdeRoutesRemaker
    {
        readonly RoutingServer routingServer;
        readonly LdeDeviceDualDomainRoutesReporter routesReporter;

        DateTime cachedAt;
        /// <summary>
        /// Null means nothing is pending.
        /// </summary>
        AddressedRoutesSpecifier cachedRoutes;

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);

        [ImportingConstructor]
        LdeRoutesRemaker(RoutingServer routingServer, LdeDeviceDualDomainRoutesReporter routesReporter)
        {
            this.routingServer = routingServer;
            this.routesReporter = routesReporter;
        }

        internal void CacheRoutes()
        {
            var routes = routesReporter.Routes;
            // A null or empty report leaves any earlier cache and timestamp untouched.
            if (routes is null ||
                0 == routes.Count)
                return;

            // Both address sequences follow the same order of routes.
            cachedRoutes = new AddressedRoutesSpecifier(routes.Select(route => route.Source.Address),
                routes.Select(route => route.Destination.Address));

            // Local time, used only in trace text.
            cachedAt = DateTime.Now;
            trace.TraceEvent(TraceEventType.Information, 0, "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", routes.Count);
        }

        internal void RemakeRoutes()
        {
            if (cachedRoutes is null)
                return;

            var details = $"dual-domain routes across LDE following change of VTL/DDR configuration at {cachedAt}.";
            trace.TraceEvent(TraceEventType.Start, 0, $"Starting to remake {details}");
            routingServer.MakeRoutes(cachedRoutes);
            trace.TraceEvent(TraceEventType.Stop, 0, $"Finished remaking {details}");

            // Cleared only after MakeRoutes returns, so a throw keeps the cache and a repeat call
            // without a new CacheRoutes does nothing.
            cachedRoutes = null;
        }
    }
}
