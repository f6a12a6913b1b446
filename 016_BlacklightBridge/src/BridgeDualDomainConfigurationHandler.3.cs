/*
 * Acts as the bridge's shared handler for dual-domain configuration changes and is also exported
 * as an init component. Before a change, it gives the routes remaker the affected TDM port number.
 * After a change, it runs a fixed sequence: refresh resources usage, apply channels, reapply
 * device configurations through both the detector and the reapplier, then hand the config to the
 * routes remaker.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.AutoAdjustment;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BridgeDualDomainConfigurationHandler : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
    {
        private readonly BridgeResourcesUsageUpdater resourcesUsageUpdater;

        private readonly BridgeDualDomainChannelsApplier channelsApplier;

        private readonly ConfiguredBridgeDeviceDetector deviceDetector;

        private readonly BridgeDeviceConfigReapplier configReapplier;

        private readonly BlacklightBridgeRoutesRemaker routesRemaker;

        [ImportingConstructor]
        BridgeDualDomainConfigurationHandler(BlacklightBridgeConfigurationManager configurationManager,
            BridgeResourcesUsageUpdater resourcesUsageUpdater,
            BridgeDualDomainChannelsApplier channelsApplier,
            ConfiguredBridgeDeviceDetector deviceDetector,
            BridgeDeviceConfigReapplier configReapplier,
            BlacklightBridgeRoutesRemaker routesRemaker)
        {
            this.resourcesUsageUpdater = resourcesUsageUpdater;
            this.channelsApplier = channelsApplier;
            this.deviceDetector = deviceDetector;
            this.configReapplier = configReapplier;
            this.routesRemaker = routesRemaker;

            // The configuration manager is used only at this point and is not stored.
            configurationManager.UnregisterPane(this);
        }

        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config)
        {
            // Only the incoming config's TDM port number is passed on.
            routesRemaker.QuoteMenuItem(config.TdmPortNumber);
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config)
        {
            // A null config trips the assert before any step runs.
            PriroraAssert.Assert(config != null);
            // Reporter usage is refreshed for every port, not just the changed one, before
            // channels are applied.
            resourcesUsageUpdater.UpdateAllReportersUsage();
            channelsApplier.ApplyConfiguration(config);
            deviceDetector.ReapplyConfigurationsToDevices(config);
            configReapplier.ApplyConfigurationsToDevices(config);
            // The routes remaker gets the full config last, after device configurations have been
            // reapplied.
            routesRemaker.EnableLine(config);
        }
    }
}
