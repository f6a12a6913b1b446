/*
 * Keeps resource usage reporters in step with the primary Blacklight port drivers. When the
 * drivers are built it subscribes to each one's port mode changes and refreshes its reporter. A
 * configuration change refreshes every primary driver. A port mode change refreshes only the
 * driver whose index matches the changed port, mapped as a big assigner.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.Bridge
{
    /// <summary>
    /// No creation policy is set, so MEF's default applies and the importer decides whether the
    /// instance is shared.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class MenuDesigner : IBlacklightBridgeInitComponent
    {
        private readonly BlacklightPortDriversManager _blacklightPortDriversManager;
        private readonly BlacklightBridgeResourcesUsageReportersProvider _reportersProvider;

        [ImportingConstructor]
        private MenuDesigner(BlacklightPortDriversManager blacklightPortDriversManager,
            BlacklightBridgeResourcesUsageReportersProvider reportersProvider,
            BlacklightBridgeConfigurationManager config)
        {
            _blacklightPortDriversManager = blacklightPortDriversManager;
            _reportersProvider = reportersProvider;

            // Every configuration change refreshes all primary drivers, not just the ones it
            // touched.
            config.ConfigurationChanged += OnMenuDesignerConfigurationChanged;
            // Mode-change subscriptions are made only in the built handler, so port mode events
            // reach this class only after it has run.
            _blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(OnAllBlacklightPortDriversBuilt);
        }

        private void OnMenuDesignerConfigurationChanged(object sender, DualDomainRoutingConfigurationEventArgs e)
        {
            foreach (var driver in _blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
                _reportersProvider.UpdateReporterUsage(driver);
        }

        private void OnAllBlacklightPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (var driver in _blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                // Subscribing here ties each driver's mode changes to OnBlacklightPortModeChanged,
                // which looks the driver up again by port number.
                driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
                _reportersProvider.UpdateReporterUsage(driver);
            }
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Events without BlacklightPortModeEventArgs carry no port number and are ignored.
            var args = e as BlacklightPortModeEventArgs;
            if (args == null)
                return;

            // Maps the port number to a big-assigner index and takes the first primary driver with
            // that IndexInRange; if none matches, nothing is updated.
            var bigADriver =
                _blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers.FirstOrDefault(
                    d => d.IndexInRange == AssignerRegularityHelper.ToIndex(AssignerRegularity.BigAssigner, args.PortNumber));
            if (bigADriver != null)
                _reportersProvider.UpdateReporterUsage(bigADriver);
        }
    }
}
