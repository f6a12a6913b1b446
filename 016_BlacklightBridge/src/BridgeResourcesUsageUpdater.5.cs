/*
 * Keeps the bridge resources-usage reporters current for each primary Blacklight port driver.
 * Driver-related work waits until the port drivers are built. At that point the class subscribes
 * to each driver's port-mode change event and refreshes every reporter. Later mode changes refresh
 * only the driver matching the event's port number, and UpdateAllReportersUsage refreshes all of
 * them on demand.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BridgeDevice;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    [Export]
    internal class BridgeResourcesUsageUpdater : IBlacklightBridgeInitComponent
    {
        private readonly PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager;
        private readonly PRIRORA.BlacklightIIBridge.DualDomain.Reporting.BlacklightBridgeResourcesUsageReportersProvider reportersProvider;

        [ImportingConstructor]
        BridgeResourcesUsageUpdater(PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager,
            PRIRORA.BlacklightIIBridge.DualDomain.Reporting.BlacklightBridgeResourcesUsageReportersProvider reportersProvider)
        {
            this.portDriversManager = portDriversManager;
            this.reportersProvider = reportersProvider;

            // Subscriptions are deferred to OnPortDriversBuilt, so this constructor itself touches
            // no driver.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        /// <summary>
        /// Refreshes every primary driver's reporter whatever its mode. The configuration handler
        /// calls it after each configuration change.
        /// </summary>
        internal void UpdateAllReportersUsage()
        {
            foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                reportersProvider.UpdateReporterUsage(driver);
            }
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // Subscribes to each driver's mode event and performs an initial refresh, so the
            // reporters reflect the current modes before any change arrives.
            foreach (var driver in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
                reportersProvider.UpdateReporterUsage(driver);
            }
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            BlacklightPortModeEventArgs args;
            // Events whose args are not BlacklightPortModeEventArgs are ignored.
            if ((args = e as BlacklightPortModeEventArgs) == null)
            {
                return;
            }
            // The event carries a port number rather than the driver, so the driver is found by
            // converting that number to a range index. If no driver matches, nothing is updated.
            var changedDriver = this.portDriversManager.AllPrimaryBlacklightPortDrivers
                .FirstOrDefault(driver =>
                    driver.IndexInRange == AssignerRegularity.Blacklight.ToIndex(args.PortNumber)
                    );
            if (changedDriver != null)
            {
                reportersProvider.UpdateReporterUsage(changedDriver);
            }
        }
    }
}
