/*
 * Keeps each primary Blacklight port driver's resource usage reporter current. The constructor
 * registers OnPortDriversBuilt with the port drivers manager. That handler subscribes to each
 * driver's port-mode change event and reports its usage once. Each later mode change finds the
 * matching driver and reports it again. UpdateAllReporters lets the dual-domain configuration
 * handler refresh every driver after a configuration change.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.Bridge
{
    /// <summary>
    ///     Dual domain support for resources usage reporting.
    /// </summary>
    [Export]
    internal class BridgeResourcesUsageReporting : IBlacklightBridgeInitComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly BlacklightBridgeResourcesUsageReportersProvider reportersProvider;

        /// <summary>
        /// The constructor is private, so instances come only from MEF composition through this
        /// importing constructor.
        /// </summary>
        [ImportingConstructor]
        private BridgeResourcesUsageReporting(BlacklightPortDriversManager portDriversManager, BlacklightBridgeResourcesUsageReportersProvider reportersProvider)
        {
            this.portDriversManager = portDriversManager;
            this.reportersProvider = reportersProvider;
            
            // Subscribing to mode changes waits until port drivers are built, because the driver
            // list is needed first.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        internal void UpdateAllReporters()
        {
            // Walks every primary driver, regardless of which device's configuration changed.
            foreach (PrimaryBlacklightPortDriver portDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                reportersProvider.UpdateReporterUsage(portDriver);
            }
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (var portDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                portDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;

                // Reports the current usage right away, so reporters are correct before any mode
                // change occurs.
                reportersProvider.UpdateReporterUsage(portDriver);
            }
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // The port number in these args is needed to find the driver, so events with other
            // args are ignored.
            var modeArgs = e as BlacklightPortModeEventArgs;
            if (modeArgs == null)
            {
                return;
            }

            // Maps the event's port number to a range index under Main regularity and picks the
            // first driver with that index.
            PrimaryBlacklightPortDriver portDriver = portDriversManager.AllPrimaryBlacklightPortDrivers.FirstOrDefault(
                driver => driver.IndexInRange == AssignerRegularityHelper.ToIndex(AssignerRegularity.Main, modeArgs.PortNumber));
            // When no driver has that index, no reporter is updated.
            if (portDriver != null)
            {
                reportersProvider.UpdateReporterUsage(portDriver);
            }
        }
    }
}
