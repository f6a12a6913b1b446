/*
 * Removes routes that depend on a blacklight port's configured mode before that mode changes. Once
 * the port drivers are built, it subscribes to each primary driver's mode-change event. On a
 * change it compares the new mode with the last one recorded for that port. Leaving concentrator
 * mode unmakes the local routes in the port's main DSP MADI domains, and leaving a bridge mode
 * also unmakes every reported dual-domain route first. The new mode is then recorded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    sealed class DomainFactoryDirectoryManager : ServerBootstrapComponent
    {
        /// <summary>
        /// Holds the last mode of each port; a port not seen yet has the enum's default value, so a
        /// change on a port is compared with that port's last mode.
        /// </summary>
        private readonly Dictionary<int, BlacklightPortMode> currentPortModes = new Dictionary<int, BlacklightPortMode>();

        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly AggregatedDualDomainRoutesReporter dualDomainRoutesReporter;

        /// <summary>
        /// Registers OnPortDriversBuilt with the drivers manager. Mode-change subscriptions are
        /// made only in that handler, so no port change is handled before the drivers exist.
        /// </summary>
        [ImportingConstructor]
        private DomainFactoryDirectoryManager(
            BlacklightPortDriversManager portDriversManager, AggregatedDualDomainRoutesReporter dualDomainRoutesReporter)
            : base()
        {
            this.portDriversManager = portDriversManager;
            this.dualDomainRoutesReporter = dualDomainRoutesReporter;
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("LiveAudioServer.DomainFactoryDirectoryManager", 
				SourceLevels.Warning);

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (PrimaryBlacklightPortDriver driver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
            }
        }

        /// <summary>
        /// Only concentrator and the two bridge modes are expected here. Example: port 3 goes from
        /// Concentrator to XLightBridge, so its local routes are unmade and XLightBridge is
        /// recorded; a later switch back to Concentrator unmakes all dual-domain routes and then
        /// port 3's local routes. A repeat of the recorded mode returns without touching routes or
        /// the dictionary.
        /// </summary>
        private void ChangePortMode(BlacklightPortMode portMode, Int32 portNumber)
        {
            PriroraAssert.Assert(portMode == BlacklightPortMode.Concentrator || portMode == BlacklightPortMode.BlacklightBridge ||
                             portMode == BlacklightPortMode.XLightBridge);
            BlacklightPortMode currentPortMode;
            currentPortModes.TryGetValue(portNumber, out currentPortMode);
            if (currentPortMode == portMode)
            {
                return;
            }
            if (currentPortMode.IsConcentratorMode())
            {
                UnmakeLocalRoutes(portNumber);
            }
            else if (currentPortMode.IsBridgeMode())
            {
                // Dual-domain routes are unmade before the local ones, and all reported routes are
                // unmade, not only this port's.
                UnmakeDualDomainRoutes();
                UnmakeLocalRoutes(portNumber);
            }
            else
            {
                PriroraAssert.Assert(currentPortMode == BlacklightPortMode.None);
            }
            currentPortModes[portNumber] = portMode;
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Events with any other argument type are ignored.
            var args = e as BlacklightPortModeEventArgs;
            if (args != null)
            {
                ChangePortMode(args.EnumValue, args.PortNumber);
            }
        }

        private void UnmakeDualDomainRoutes()
        {
            // Each reported route is looked up by source and destination address, and routes not
            // found in the database are dropped.
            var routes =
                dualDomainRoutesReporter.Routes.Select(route => RouteDatabase.Instance.GetRoute(route.Source.Address, route.Destination.Address)).WhereNotNull()
                                          .ToArray();
            // With nothing to unmake, no trace is written and no routing call is made.
            if (routes.Length == 0)
            {
                return;
            }
            Tracer.TraceInformation(String.Format("Starting to unmake {0} dual-domain route(s) in advance of the configured blacklight port mode changing.", routes.Length));
            // All routes are unmade in one call. Any result other than Ok logs a single error, and
            // the finishing trace is still written.
            if (Router.Instance.RoutingServer.UnmakeRoutes(routes, "RemoveDdrRoutes").Any(result => result.Value != Result.Ok))
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
            }
            Tracer.TraceInformation("Finished unmaking dual-domain route(s) in advance of the configured blacklight port mode changing.");
        }

        private void UnmakeLocalRoutes(int portNumber)
        {
            PrimaryBlacklightPortDriver driver = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);
            // For each main DSP core MADI port driver of this port, every route within its net
            // slot's domain is unmade. The cast throws InvalidCastException if MadiOnBlacklight is
            // not a MadiPortRangeDriver.
            PriroraAssert.Assert(driver != null);
            ((MadiPortRangeDriver) driver.MadiOnBlacklight).PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>().Select(madiPortDriver => madiPortDriver.MadiPortNetDomains).ForEach
                (netDomains => Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(((Domain) netDomains.NetSlot).Address, caller: "RemoveLocalRoutes"));
        }
    }
}
