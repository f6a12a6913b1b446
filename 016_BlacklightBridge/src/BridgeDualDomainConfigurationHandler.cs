/*
 * Reacts to dual-domain device configuration changes for the Bridge. Before a change, it hands the
 * device's TDM port number to the routes remaker. After the change, it runs a fixed sequence:
 * refresh resource usage reporters, apply MADI channel layout, notify the device detector, reapply
 * Dante routing, then resolve routes for the new config. The routes remaker is therefore called
 * first on "changing" and last on "changed", bracketing the other steps. The instance is a shared
 * MEF part and hands itself to the configuration manager from its constructor.
 */
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using PRIRORA.Blacklight.Bridge.AutoAdjustment;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;

namespace Blacklight.Bridge
{
    /// <summary>
    ///     Bridge config.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BridgeDualDomainConfigurationHandler : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
    {
        private readonly BridgeResourcesUsageReporting resourcesUsageReporting;
        private readonly BridgeMadiChannelsConfigurator madiChannelsConfigurator;
        private readonly ConfiguredBridgeDeviceDetector deviceDetector;
        private readonly DanteDualDomainConfigReapplier danteConfigReapplier;
        private readonly BlacklightBridgeRoutesRemaker routesRemaker;

        /// <summary>
        /// The constructor is private, so instances come only from MEF composition through this
        /// importing constructor.
        /// </summary>
        [ImportingConstructor]
        private BridgeDualDomainConfigurationHandler(
            BlacklightBridgeConfigurationManager configurationManager,
            BridgeResourcesUsageReporting resourcesUsageReporting,
            BridgeMadiChannelsConfigurator madiChannelsConfigurator,
            ConfiguredBridgeDeviceDetector deviceDetector,
            DanteDualDomainConfigReapplier danteConfigReapplier,
            BlacklightBridgeRoutesRemaker routesRemaker)
        {
            this.resourcesUsageReporting = resourcesUsageReporting;
            this.madiChannelsConfigurator = madiChannelsConfigurator;
            this.deviceDetector = deviceDetector;
            this.danteConfigReapplier = danteConfigReapplier;
            this.routesRemaker = routesRemaker;
            // Runs after every field is assigned, so any callback the manager makes into this
            // handler during the call finds its collaborators set.
            configurationManager.ExitConfig(this);
        }

        #region IHandlesDualDomainConfiguation Members

        /// <summary>
        ///     IHandlesDualDomainConfiguation member.
        /// </summary>
        [UsedImplicitly]
        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config)
        {
            // Only the TDM port number is passed at this stage; the rest of the configuration is
            // used once the change has completed.
            routesRemaker.OrderDevice(config.TdmPortNumber);
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config)
        {
            // Precondition for the whole sequence below, since each step receives this config.
            PriroraAssert.Assert(config != null);

            // Refreshes every primary port's reporter, not only the port named by config.
            resourcesUsageReporting.UpdateAllReporters();

            // Has an effect only when the port at config's TDM port number is configured as a
            // Bridge device.
            madiChannelsConfigurator.ApplyDualDomainConfiguration(config);

            deviceDetector.HandleDualDomainConfigChanged(config);

            // Apply dante routes as per new configuration.
            danteConfigReapplier.ApplyDualDomainConfigToDanteDriver(config);

            // Last step, so routes are resolved after MADI channels, device detection and Dante
            // routing reflect the new configuration.
            routesRemaker.ResolveTreeNode(config);
        }
        #endregion
    }
}
