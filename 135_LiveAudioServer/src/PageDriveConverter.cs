/*
 * Keeps routing in step with each blacklight port's configured mode by removing the routes that
 * belonged to the mode being left. Once the port drivers exist, it subscribes to every primary
 * port driver's mode-change event. Each change goes to ApplyPortMode, which compares the new mode
 * with the one last applied. Leaving concentrator mode removes the routes inside each main DSP
 * core MADI port's domains for that port; leaving bridge mode first unmakes the dual-domain routes
 * the reporter lists, then removes the same local routes. The last applied mode is one field
 * shared by the events of every port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PageDriveConverter : ServerBootstrapComponent
    {
        /// <summary>
        /// Starts at the default value, and ApplyPortMode treats that as meaning no mode has been
        /// applied yet, so there is nothing to tear down. It is written only after the old mode's
        /// routes have been removed.
        /// </summary>
        private BlacklightPortMode currentPortMode;
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly AggregatedDualDomainRoutesReporter dualDomainRoutesReporter;

        [ImportingConstructor]
        private PageDriveConverter(BlacklightPortDriversManager portDriversManager, AggregatedDualDomainRoutesReporter dualDomainRoutesReporter)
        {
            this.portDriversManager = portDriversManager;
            this.dualDomainRoutesReporter = dualDomainRoutesReporter;
            // OnPortDriversBuilt is handed to the manager rather than run here, because its
            // subscriptions need AllPrimaryBlacklightPortDrivers to be populated.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveAudioServer.IO.BlacklightBridge.BlacklightBridgePortModeRoutingUpdater", SourceLevels.Warning);

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (var primaryBlacklightPortDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
            }
        }

        private void ApplyPortMode(BlacklightPortMode newPortMode, int portNumber)
        {
            // Only Concentrator, Bridge and Off are expected as targets.
            PriroraAssert.Assert(newPortMode == BlacklightPortMode.Concentrator || newPortMode == BlacklightPortMode.Bridge || newPortMode == BlacklightPortMode.Off);
            // Re-applying the mode already recorded does nothing, so a repeated event never
            // removes routes twice.
            if (currentPortMode == newPortMode)
            {
                return;
            }
            // The teardown depends on the old mode, not the new one. For example, going from
            // Bridge to Off removes both the dual-domain and the local routes, while going from
            // Concentrator to Bridge removes only the local routes.
            if (currentPortMode.IsConcentratorMode())
            {
                RemoveLocalRoutes(portNumber);
            }
            else if (currentPortMode.IsBridgeMode())
            {
                RemoveDualDomainRoutes();
                RemoveLocalRoutes(portNumber);
            }
            else
            {
                // Any other old mode is expected to be the default seen before the first change,
                // when there is nothing to remove.
                PriroraAssert.Assert(currentPortMode == default(BlacklightPortMode));
            }
            currentPortMode = newPortMode;
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Event args of any other type are ignored, and the recorded mode is left unchanged.
            if (e is BlacklightPortModeEventArgs blacklightPortModeEventArgs)
            {
                ApplyPortMode(blacklightPortModeEventArgs.EnumValue, blacklightPortModeEventArgs.PortNumber);
            }
        }

        private void RemoveDualDomainRoutes()
        {
            // Looks up each reported route in RouteDatabase by source and destination address and
            // drops routes with no database entry. The array is built once, so the count that is
            // traced and the set that is unmade are the same.
            var routes = dualDomainRoutesReporter.Routes.Select(route => RouteDatabase.Instance.GetRoute(route.Source.Address, route.Destination.Address)).WhereNotNull().ToArray();
            // With nothing to unmake, the method returns before tracing or calling the routing
            // server.
            if (routes.Length == 0)
            {
                return;
            }
            Trace.TraceInformation($"Starting to unmake {routes.Length} dual-domain route(s) in advance of the configured blacklight port mode changing.");
            // Any result other than RerouteInitiated counts as a failure. One error is logged for
            // the whole batch rather than one per route.
            if (Router.Instance.RoutingServer.UnmakeRoutes(routes, "RemoveDdrRoutes").Any((KeyValuePair<Route, Result> result) => result.Value != Result.RerouteInitiated))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
            }
            Trace.TraceInformation("Finished unmaking dual-domain route(s) in advance of the configured blacklight port mode changing.");
        }

        private void RemoveLocalRoutes(int portNumber)
        {
            PrimaryBlacklightPortDriver mainDspPrimaryBlacklightPortDriver = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);
            // Every port that reaches a mode change is expected to have a main DSP primary driver.
            PriroraAssert.Assert(mainDspPrimaryBlacklightPortDriver != null);
            // Only the MADI port drivers of type MainDspCorePrimaryMadiPortDriver on this port are
            // used, and each one's net domains are cleared in turn.
            mainDspPrimaryBlacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>().Select(madiPortDriver => madiPortDriver.MadiPortNetDomains).ForEach(RemoveRoutesWithinDomain);
        }

        private static void RemoveRoutesWithinDomain(MadiPortNetDomains madiPortNetDomains)
        {
            // Unmakes every route within the domain at the net slot's address, passing the default
            // IoStyle.
            Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(madiPortNetDomains.NetSlot.Address, default(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle), "RemoveLocalRoutes");
        }
    }
}
