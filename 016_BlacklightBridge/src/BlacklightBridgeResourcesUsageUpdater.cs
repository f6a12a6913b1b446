/*
 * Keeps the bridge resource-usage reporters in step with each primary Blacklight port driver. The
 * constructor registers HandlePortDriversBuilt with the drivers manager. That handler subscribes
 * to every driver's port-mode change and refreshes that driver's usage. A mode change then
 * refreshes only the matching driver. UpdateAllReporterUsages refreshes every driver on demand, as
 * the coordinator does after a dual-domain config change.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.Bridge {
    [Export]
    internal class BlacklightBridgeResourcesUsageUpdater : IBlacklightBridgeInitComponent {
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly BlacklightBridgeResourcesUsageReportersProvider usageReportersProvider;

        [ImportingConstructor]
        private BlacklightBridgeResourcesUsageUpdater(BlacklightPortDriversManager portDriversManager, BlacklightBridgeResourcesUsageReportersProvider reportersProvider) {
            this.portDriversManager = portDriversManager;
            usageReportersProvider = reportersProvider;
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(HandlePortDriversBuilt);
        }

        internal void UpdateAllReporterUsages() {
            foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers) {
                usageReportersProvider.UpdateReporterUsage(driver);
            }
        }

        private void HandlePortDriversBuilt(object sender, EventArgs e) {
            foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers) {
                driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += HandlePortModeChanged;
                // Refreshing here makes usage current without waiting for a first mode change.
                usageReportersProvider.UpdateReporterUsage(driver);
            }
        }

        private void HandlePortModeChanged(object sender, EventArgs e) {
            var modeArgs = e as BlacklightPortModeEventArgs;
            if (modeArgs == null) {
                return;
            }
            // The event carries a port number, so ToIndex with Standard regularity turns it into
            // the IndexInRange to match; other event-arg types and unmatched ports change nothing.
            var changedDriver = portDriversManager.AllPrimaryBlacklightPortDrivers.FirstOrDefault(driver => ((BlacklightPortDriver)driver).IndexInRange == AssignerRegularityHelper.ToIndex(AssignerRegularity.Standard, modeArgs.PortNumber));
            if (changedDriver != null)
            {
                usageReportersProvider.UpdateReporterUsage(changedDriver);
            }
        }
    }
}
