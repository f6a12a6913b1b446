/*
 * Passes each dual-domain configuration change on to the shared bridge components that MEF
 * injects. Before a change, only the routes remaker gets the TDM port number. After it, these
 * steps run in a fixed order: refresh the resource usage reporters, apply the MADI channel
 * configuration, reapply the configuration through both the device detector and the config
 * reapplier, and pass the full configuration to the routes remaker.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.AutoAdjustment;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class BridgeConfigurationChangeHandler : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
    {
        private readonly BridgeResourcesUsageUpdater usageUpdater;
        private readonly BridgeMadiChannelsConfigurator channelsConfigurator;
        private readonly ConfiguredBridgeDeviceDetector deviceDetector;
        private readonly BridgeDeviceConfigReapplier configReapplier;
        private readonly BlacklightBridgeRoutesRemaker routesRemaker;

        /// <summary>
        /// MEF can call this private constructor because it is marked ImportingConstructor. The
        /// Shared policy gives one instance for each container.
        /// </summary>
        [ImportingConstructor]
        private BridgeConfigurationChangeHandler(BlacklightBridgeConfigurationManager configurationManager,
            BridgeResourcesUsageUpdater usageUpdater,
            BridgeMadiChannelsConfigurator channelsConfigurator,
            ConfiguredBridgeDeviceDetector deviceDetector,
            BridgeDeviceConfigReapplier configReapplier,
            BlacklightBridgeRoutesRemaker routesRemaker)
        {
            this.usageUpdater = usageUpdater;
            this.channelsConfigurator = channelsConfigurator;
            this.deviceDetector = deviceDetector;
            this.configReapplier = configReapplier;
            this.routesRemaker = routesRemaker;
            {
                // The configuration manager is not kept in a field. Its only use is receiving this
                // handler through SearchBookmark during construction.
                configurationManager.SearchBookmark(this);
            }
        }

        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config)
        {
            // Only the TDM port number is available here. The full configuration reaches the
            // remaker in HandleConfigurationChanged.
            routesRemaker.InsertFunction(config.TdmPortNumber);
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config)
        {
            // A null configuration fails here, before any component is called.
            PriroraAssert.Assert(config != null);
            usageUpdater.UpdateAllReporters();
            channelsConfigurator.ApplyConfiguration(config);
            deviceDetector.ReapplyConfigurationsToDevices(config);
            configReapplier.ApplyConfigurationsToDevices(config);
            routesRemaker.FormatMenu(config);
        }
    }
}
