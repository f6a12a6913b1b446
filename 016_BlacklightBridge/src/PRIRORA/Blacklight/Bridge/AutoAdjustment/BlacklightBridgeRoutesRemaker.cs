/*
 * Keeps a snapshot of the dual-domain routes on a Blacklight port and later asks the routing
 * server to make them again. HandleBlacklightPortModeChanged copies the source and destination
 * addresses of the port's reported routes into a per-port cache entry. A later call that passes
 * the port's device configuration remakes those routes and then clears the entry. A null entry
 * means nothing is waiting for that port. One timestamp is shared by all ports and holds the time
 * of the most recent snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight.Bridge.AutoAdjustment
{
    /// <summary>
    /// When the number of VTLs changes, caches the dual-domain routes across a Blacklight Bridge port
    /// and remakes them through the routing server once the new configuration is in place.
    /// </summary>
    
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class BlacklightBridgeRoutesRemaker : IBlacklightBridgeInitComponent
    {
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource(nameof(BlacklightBridgeRoutesRemaker), SourceLevels.Information);

        private readonly RoutingServer routingServer;
        private readonly BlacklightBridgeDeviceDualDomainRoutesReporterManager dualDomainReporterManager;
        /// <summary>
        /// Keyed by Blacklight port number. A null value means no routes are waiting to be remade
        /// for that port.
        /// </summary>
        private readonly Dictionary<int, AddressedRoutesSpecifier> dualDomainRoutesForConfigChange;
        /// <summary>
        /// Written by every snapshot on any port and read only for the remake log message. A newer
        /// snapshot on another port therefore changes the time logged for this one.
        /// </summary>
        private DateTime timeOfChange;

        [ImportingConstructor]
        private BlacklightBridgeRoutesRemaker(RoutingServer routingServer, 
                                              BlacklightBridgeDeviceDualDomainRoutesReporterManager dualDomainReporterManager,
                                              BlacklightBridgeConfigurationManager blacklightBridgeConfigurationManager)
        {
            // Every PerBlacklightCard port starts with a null entry, so
            // RemakeCachedDualDomainRoutes finds the key and treats it as having nothing pending.
            dualDomainRoutesForConfigChange = new Dictionary<int, AddressedRoutesSpecifier>();
            foreach (var blacklightPort in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                dualDomainRoutesForConfigChange.Add(blacklightPort, null);
            }

            this.routingServer = routingServer;
            this.dualDomainReporterManager = dualDomainReporterManager;
        }

        internal void HandleBlacklightPortModeChanged(int blacklightPort)
        {
            // A port without a reporter returns here and keeps any earlier cached entry.
            if (!dualDomainReporterManager.ReportersByPort.ContainsKey(blacklightPort))
            {
                return;
            }

            var routesReporter = dualDomainReporterManager.ReportersByPort[blacklightPort];
            var routes = routesReporter.Routes;

            // Null or empty route lists also return early. A previous snapshot for the port is
            // then kept, not cleared.
            if ((routes == null) || (routes.Count == 0))
            {
                return;
            }

            // Both address sequences come from the same list in the same order, so position n in
            // each belongs to the same route. A new snapshot replaces any entry not yet remade.
            dualDomainRoutesForConfigChange[blacklightPort] = 
                new AddressedRoutesSpecifier(routes.Select(route => route.Source.Address),
                                             routes.Select(route => route.Destination.Address));
            timeOfChange = DateTime.Now;
            log.TraceEvent(TraceEventType.Information, 0,
                           $"Cached {routes.Count} dual-domain routes to be remade across Blacklight Bridge port {blacklightPort}" +
                           $" after coming change of VTL/DDR configuration.");
        }

        private void RemakeCachedDualDomainRoutes(int blacklightPort)
        {
            // Ports outside the seeded set, and ports with nothing pending, are ignored.
            if (!dualDomainRoutesForConfigChange.ContainsKey(blacklightPort)
             || (dualDomainRoutesForConfigChange[blacklightPort] == null))
            {
                return;
            }

            var what = $"dual-domain routes across Blacklight Bridge port {blacklightPort}"
                     + $" following change of VTL/DDR configuration at {timeOfChange}.";
            log.TraceEvent(TraceEventType.Start, 0, "Starting to remake " + what);
            routingServer.MakeRoutes(dualDomainRoutesForConfigChange[blacklightPort]);
            log.TraceEvent(TraceEventType.Stop, 0, "Finished remaking " + what);

            // Clearing the entry makes a repeat call do nothing until the next snapshot. If
            // MakeRoutes throws, this line is not reached and the entry stays in place.
            dualDomainRoutesForConfigChange[blacklightPort] = null;
        }

        /// <summary>
        /// The configuration's TdmPortNumber is used as the cache key, so it has to match the
        /// Blacklight port number used when the snapshot was taken.
        /// </summary>
        internal void RemakeCachedDualDomainRoutes(ISpecifiesDualDomainDevice config)
        {
            PriroraAssert.Assert(config != null, "config != null");
            RemakeCachedDualDomainRoutes(config.TdmPortNumber);
        }
    }
}
