/*
 * Holds dual-domain routes across LDE while a configuration change is under way: OpenRoutes
 * snapshots the source and destination addresses of the routes the reporter currently lists, and
 * ExitRoutes asks the routing server to make those routes again, then drops the snapshot. The
 * calls must come in that order, and ExitRoutes does nothing when no snapshot is pending. With the
 * shared creation policy, every importer uses the same instance and so the same snapshot.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.RoutingEngine;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConfigQueueDirectoryManager : ILiveDanteExpansionInitComponent
    {
        #region Private Fields

        private static readonly PRIRORA.Severity.SeverityTraceSource trace =
            new PRIRORA.Severity.SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);

        private readonly RoutingServer routingServer;

        private readonly PRIRORA.LiveDanteExpansion.DualDomain.Reporting.LdeDeviceDualDomainRoutesReporter dualDomainRoutes;

        /// <summary>
        /// Time of the last snapshot, used only in the trace text written by ExitRoutes.
        /// </summary>
        private DateTime cachedDateTime;

        /// <summary>
        /// Pending snapshot; null means nothing is waiting to be remade. OpenRoutes sets it and
        /// ExitRoutes clears it.
        /// </summary>
        private AddressedRoutesSpecifier routesToMake;
        #endregion

        #region Constructors and Re-initialisers

        // Necessary for MEF construction.
        [ImportingConstructor]
        private ConfigQueueDirectoryManager
            (
            RoutingServer routingServer,
            PRIRORA.LiveDanteExpansion.DualDomain.Reporting.LdeDeviceDualDomainRoutesReporter dualDomainRoutes
            )
        {
            this.routingServer = routingServer;
            this.dualDomainRoutes = dualDomainRoutes;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Caches dual-domain routes across LDE whilst configuration changes are in effect.
        /// </summary>
        internal void OpenRoutes()
        {
            var routes = dualDomainRoutes.Routes;
            // A null or empty report returns early and leaves any earlier snapshot and its time in
            // place rather than clearing them.
            if (routes == null || routes.Count == 0)
                return;

            // Only the addresses are kept. Both sequences are taken from the same route list in
            // the same order.
            routesToMake = new AddressedRoutesSpecifier
                                (
                                    routes.Select(route => route.Source.Address),
                                    routes.Select(route => route.Destination.Address)
                                );
            cachedDateTime = DateTime.Now;
            trace.TraceInformation("Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.",
                                        routes.Count);
        }

        /// <summary>
        /// Remakes cached dual-domain routes across LDE on subsequent change of VTL/DDR configuration.
        /// </summary>
        internal void ExitRoutes()
        {
            if (routesToMake == null)
                return;

            var requestDsc = "dual-domain routes across LDE following change of VTL/DDR configuration at " +
                                        cachedDateTime + ".";
            trace.TraceEvent(TraceEventType.Start, 0, "Starting to remake " + requestDsc);
            routingServer.MakeRoutes(routesToMake);
            trace.TraceEvent(TraceEventType.Stop, 0, "Finished remaking " + requestDsc);

            // Clearing only after the call stops a second ExitRoutes from remaking the same
            // routes. If MakeRoutes throws, this line is skipped and the snapshot stays for a
            // later call.
            routesToMake = null;
        }

        #endregion
    }
}
