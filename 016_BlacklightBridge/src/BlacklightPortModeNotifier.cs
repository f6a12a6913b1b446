/*
 * Keeps resource-usage reporters in step with the primary Blacklight port drivers. The constructor
 * subscribes to configuration changes and registers a handler with the port drivers manager for
 * when drivers are built. That handler hooks each driver's port-mode event and refreshes its
 * usage. A configuration change refreshes usage for every primary driver, while a port-mode change
 * refreshes only the driver whose index matches the event's port number.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.Bridge
{
    [Export(typeof (IBlacklightBridgeInitComponent))]
    internal class BlacklightPortModeNotifier : IBlacklightBridgeInitComponent
    {
        private readonly BlacklightPortDriversManager _portDriversManager;
        private readonly BlacklightBridgeResourcesUsageReportersProvider _reportersProvider;

        [ImportingConstructor]
        private BlacklightPortModeNotifier(BlacklightPortDriversManager driversManager,
            BlacklightBridgeResourcesUsageReportersProvider reportersProvider,
            BlacklightBridgeConfigurationManager configurationManager)
        {
            this._reportersProvider = reportersProvider;
            this._portDriversManager = driversManager;
            // Any configuration change refreshes every primary driver, not only those whose mode
            // changed.
            configurationManager.ConfigurationChanged += UpdateReporter;
            this._portDriversManager.AddPortDriversBuiltHandlerOrCall(AddPortDriverModeNotifications);
        }

        private void UpdateReporter(object sender, DualDomainRoutingConfigurationEventArgs e)
        {
            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in this._portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                this._reportersProvider.UpdateReporterUsage(primaryBlacklightPortDriver);
            }
        }

        private void AddPortDriverModeNotifications(object sender, EventArgs e)
        {
            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in this._portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += PortModeChanged;
                // Usage is also refreshed at once, so reporters match the current mode before any
                // change event arrives.
                this._reportersProvider.UpdateReporterUsage(primaryBlacklightPortDriver);
            }
        }

        private void PortModeChanged(object sender, EventArgs e)
        {
            // Events without BlacklightPortModeEventArgs carry no port number, so they are
            // ignored.
            var args = e as BlacklightPortModeEventArgs;
            if (args == null)
            {
                return;
            }
            // The port number is mapped through BlacklightNetReceive.ToIndex and compared with
            // each driver's IndexInRange; the first match wins.
            PrimaryBlacklightPortDriver blPort =
                this._portDriversManager.AllPrimaryBlacklightPortDrivers.FirstOrDefault(driver => driver.IndexInRange ==
                                                                                               AssignerRegularity.BlacklightNetReceive.ToIndex(args.PortNumber));
            // If no driver matches, no reporter is touched.
            if (blPort != null)
            {
                this._reportersProvider.UpdateReporterUsage(blPort);
            }
        }
    }
}
