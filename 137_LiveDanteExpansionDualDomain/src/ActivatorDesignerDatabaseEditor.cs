/*
 * Saves the routes the reporter currently lists into a pending route specifier, and later asks the
 * routing server to rebuild them and then clears the pending set. JoinTreeNode has to run before
 * SearchStream, because the two methods share the pending specifier and the time it was saved. The
 * class is exported as one shared instance.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ActivatorDesignerDatabaseEditor : ILiveDanteExpansionInitComponent
    {
        readonly RoutingServer routingServer;

        readonly LdeDeviceDualDomainRoutesReporter routesReporter;

        DateTime cacheTime = DateTime.MinValue;

        AddressedRoutesSpecifier routesToRemake = null;

        [ImportingConstructor]
        ActivatorDesignerDatabaseEditor(RoutingServer routingServer, LdeDeviceDualDomainRoutesReporter routesReporter)
        {
            this.routingServer = routingServer;
            this.routesReporter = routesReporter;
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);

        internal void JoinTreeNode()
        {
            var routes = routesReporter.Routes;
            // When no routes are reported, nothing new is saved, so any set saved earlier stays
            // pending.
            if (routes == null || routes.Count == 0)
                return;

            // Sources and destinations are read in two passes over the same route list, so both
            // sequences follow the same route order.
            routesToRemake = new AddressedRoutesSpecifier(
                routes.Select(a => a.Source.Address),
                routes.Select(a => a.Destination.Address));
            cacheTime = DateTime.Now;

            trace.TraceEvent(TraceEventType.Information, 0,
                "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", routes.Count);
        }

        internal void SearchStream()
        {
            // Without an earlier JoinTreeNode capture there is nothing to rebuild.
            if (routesToRemake == null)
                return;

            string ddString = "dual-domain routes across LDE following change of VTL/DDR configuration at " + cacheTime + ".";

            trace.TraceEvent(TraceEventType.Start, 0,
                "Starting to remake " + ddString);

            routingServer.MakeRoutes(routesToRemake);

            trace.TraceEvent(TraceEventType.Stop, 0,
                "Finished remaking " + ddString);

            // Clearing the set makes another call do nothing until routes are saved again. If
            // MakeRoutes throws, the set stays pending.
            routesToRemake = null;
        }
    }
}
