using PRIRORA.Blacklight.Bridge.AutoAdjustment;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Handles Dual Domain configuration changes of Blacklight Bridge.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    class BlacklightBridgeDualDomainConfigurationHandler : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
    {
        readonly BridgeResourcesUsageUpdater resources;
        readonly BridgeMadiChannelsConfigurator switcher;
        readonly ConfiguredBridgeDeviceDetector detector;
        readonly BridgeDeviceConfigReapplier queue;
        readonly BlacklightBridgeRoutesRemaker remaker;

        /// <summary> Initialises a new instance of the <see cref="BlacklightBridgeDualDomainConfigurationHandler"/> class. </summary>
        [ImportingConstructor]
        BlacklightBridgeDualDomainConfigurationHandler(
            BlacklightBridgeConfigurationManager bridgeConfiguration,
            BridgeResourcesUsageUpdater resources,
            BridgeMadiChannelsConfigurator switcher,
            ConfiguredBridgeDeviceDetector detector,
            BridgeDeviceConfigReapplier queue,
            BlacklightBridgeRoutesRemaker remaker
        )
        {
            this.resources = resources;
            this.switcher = switcher;
            this.detector = detector;
            this.queue = queue;
            this.remaker = remaker;

            // Registers this object as the configuration handler so it receives the changing and
            // changed calls below.
            bridgeConfiguration.ConnectConfigurator(this);
        }

        /// <summary>
        /// Handle configuration to be used
        /// </summary>
        /// <param name="config"></param>
        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config)
        {
            // Runs before the change is applied, using the TDM port of the incoming configuration.
            remaker.HandleBlacklightPortModeChanged(config.TdmPortNumber);
        }

        /// <summary>
        /// Handle configuration changes.
        /// </summary>
        /// <param name="config"></param>
        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config)
        {
            // The null check is an assertion only; the calls below expect a non-null
            // configuration.
            PriroraAssert.Assert(config != null);

            // update driver feature usages.
            resources.UpdateBridgeResourcesUsageReporters();

            // Apply the channel configuration to the MADI ports.
            switcher.HandleDualDomainConfigChanged(config);

            detector.HandleDualDomainConfigChanged(config);

            // Apply the configuration to the Dante driver.
            queue.ApplyDualDomainConfigToDanteDriver(config);

            // Last step, after every other part has applied the new configuration.
            remaker.RemakeCachedDualDomainRoutes(config);
        }
    }
}
