/*
 * Keeps the resource usage reports of the primary Blacklight port drivers current. When the port
 * drivers are built, each driver's configured port mode change event is subscribed and its report
 * refreshed. A later mode change refreshes only the driver on that port. UpdateAllReporterUsages
 * refreshes every driver on demand, as DualDomainMonitor does after a dual domain configuration
 * change.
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

            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        internal void UpdateAllReporterUsages()
        {
            foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                reportersProvider.UpdateReporterUsage(driver);
            }
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnPortModeChanged;
                reportersProvider.UpdateReporterUsage(driver);
            }
        }

        private void OnPortModeChanged(object sender, EventArgs e)
        {
            // Event args that are not BlacklightPortModeEventArgs carry no port number, so they
            // are ignored.
            var modeArgs = e as BlacklightPortModeEventArgs;
            if (modeArgs == null) return;
            // The event gives a port number while drivers are matched by IndexInRange, so the
            // number is converted with ToIndex for the BlacklightBridge regularity; if no driver
            // matches, nothing is updated.
            var driver = portDriversManager.AllPrimaryBlacklightPortDrivers
                .FirstOrDefault(portDriver => portDriver.IndexInRange == AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightBridge, modeArgs.PortNumber));
            if (driver != null)
            {
                reportersProvider.UpdateReporterUsage(driver);
            }
        }
    }
}
