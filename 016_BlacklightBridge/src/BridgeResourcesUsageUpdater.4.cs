/*
 * Keeps the bridge resources usage reporters current for every primary Blacklight port driver.
 * Once the manager reports its drivers built, this class subscribes to each port's mode changes
 * and refreshes every reporter. After that, a mode change refreshes only the matching port, and
 * UpdateAllReporters refreshes every port on request from the configuration change handler.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.Bridge
{
    [Export]
    internal class BridgeResourcesUsageUpdater : IBlacklightBridgeInitComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly BlacklightBridgeResourcesUsageReportersProvider reportersProvider;

        [ImportingConstructor]
        private BridgeResourcesUsageUpdater(BlacklightPortDriversManager portDriversManager,
            BlacklightBridgeResourcesUsageReportersProvider reportersProvider)
        {
            this.portDriversManager = portDriversManager;
            this.reportersProvider = reportersProvider;
            {
                // Mode-change subscriptions are made in OnPortDriversBuilt, not here, so they
                // depend on the manager invoking that handler.
                this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
            }
        }

        internal void UpdateAllReporters()
        {
            foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                reportersProvider.UpdateReporterUsage(driver);
            }
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (var primaryPort in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                primaryPort.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnPortModeChanged;
                reportersProvider.UpdateReporterUsage(primaryPort);
            }
        }

        private void OnPortModeChanged(object sender, EventArgs e)
        {
            {
                var details = e as BlacklightPortModeEventArgs;
                if (details == null)
                {
                    return;
                }
                // The event's Base1 port number is converted to an index so it can be matched
                // against IndexInRange. If no driver matches, no reporter is updated.
                var driver = portDriversManager.AllPrimaryBlacklightPortDrivers.FirstOrDefault(builder =>
                    builder.IndexInRange == AssignerRegularityHelper.ToIndex(AssignerRegularity.Base1, details.PortNumber));
                if (driver != null)
                {
                    reportersProvider.UpdateReporterUsage(driver);
                }
            }
        }
    }
}
