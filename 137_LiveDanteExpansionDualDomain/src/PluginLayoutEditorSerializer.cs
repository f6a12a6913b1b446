using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Caches the dual-domain routes reported for LDE devices before a change of VTL/DDR configuration,
    /// and remakes them through the routing server once the change has been made.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PluginLayoutEditorSerializer : ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Routing server used to remake the cached routes.
        /// </summary>
        private readonly RoutingServer routingServer;
        /// <summary>
        /// Reporter of the dual-domain routes currently configured across LDE.
        /// </summary>
        private readonly LdeDeviceDualDomainRoutesReporter routesReporter;
        /// <summary>
        /// Time at which the routes were last cached.
        /// </summary>
        private DateTime routesCachedAt;
        /// <summary>
        /// Routes waiting to be remade; null when there are none.
        /// </summary>
        private AddressedRoutesSpecifier cachedRoutes;

        /// <summary>
        /// Creates the component from the routing server and the dual-domain routes reporter.
        /// </summary>
        [ImportingConstructor]
        private PluginLayoutEditorSerializer(
            RoutingServer         server,
            LdeDeviceDualDomainRoutesReporter reporter)
        {
            routingServer  = server;
            routesReporter = reporter;
        }

        /// <summary>
        /// Trace source for this component.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);

        /// <summary>
        /// Caches the currently reported dual-domain routes; nothing is cached when there are none.
        /// </summary>
        internal void InsertFunction()
        {
            var newRoutes = routesReporter.Routes;

            // An empty or null report leaves any earlier cache and its time untouched, so routes
            // cached before are still remade.
            if (newRoutes is null || newRoutes.Count == 0) return;

            // Sources and destinations are passed as two parallel sequences built from the same
            // list, so the nth source pairs with the nth destination; both selections must keep
            // the order and count of newRoutes.
            cachedRoutes = new AddressedRoutesSpecifier (

                newRoutes.Select (route => route.Source     .Address),

                newRoutes.Select (route => route.Destination.Address));

            // A second cache before a remake replaces both the routes and this time.
            routesCachedAt = DateTime.Now;

            trace.TraceEvent(TraceEventType.Information, 0, "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", newRoutes.Count);
        }

        /// <summary>
        /// Remakes the cached routes, if any, and clears the cache.
        /// </summary>
        internal void FormatMenu()
        {
            // Null means nothing was cached since the last remake, so a call with no pending
            // change does nothing.
            if (cachedRoutes is null) return;

            // The cache time goes into both log lines so the start and finish entries can be
            // matched to the caching that produced them.
            string description = $"dual-domain routes across LDE following change of VTL/DDR configuration at {routesCachedAt}.";

            trace.TraceEvent(TraceEventType.Start, 0, $"Starting to remake {description}");

            routingServer.MakeRoutes(cachedRoutes);

            trace.TraceEvent(TraceEventType.Stop, 0, $"Finished remaking {description}");

            // Cleared only after MakeRoutes returns, so if it throws the cache stays and a later
            // call tries the same routes again.
            cachedRoutes = null;
        }
    }
}
