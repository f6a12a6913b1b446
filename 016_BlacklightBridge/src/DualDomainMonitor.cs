/*
 * Fans dual domain configuration changes for the bridge out to the other bridge components. The
 * constructor passes this instance to the configuration manager through IncreaseProject. The two
 * IHandlesDualDomainConfiguation methods bracket a change, calling routesRemaker.ProcessPlugin
 * before it and routesRemaker.CloseView after it.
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
    internal class DualDomainMonitor : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
    {
        private readonly BridgeResourcesUsageUpdater resourcesUsageUpdater;
        private readonly DualDomainMadiRouter madiRouter;
        private readonly ConfiguredBridgeDeviceDetector deviceDetector;
        private readonly BridgeDeviceConfigReapplier configReapplier;
        private readonly BlacklightBridgeRoutesRemaker routesRemaker;

        [ImportingConstructor]
        private DualDomainMonitor(BlacklightBridgeConfigurationManager configurationManager,
            BridgeResourcesUsageUpdater resourcesUsageUpdater,
            DualDomainMadiRouter madiRouter,
            ConfiguredBridgeDeviceDetector deviceDetector,
            BridgeDeviceConfigReapplier configReapplier,
            PRIRORA.Blacklight.Bridge.AutoAdjustment.BlacklightBridgeRoutesRemaker routesRemaker)
        {
            this.resourcesUsageUpdater = resourcesUsageUpdater;
            this.madiRouter = madiRouter;
            this.deviceDetector = deviceDetector;
            this.configReapplier = configReapplier;
            this.routesRemaker = routesRemaker;

            configurationManager.IncreaseProject(this);
        }

        #region IHandlesDualDomainConfiguation members

        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config)
        {
            // Unlike HandleConfigurationChanged, this method has no assert, so a null config
            // throws NullReferenceException when TdmPortNumber is read.
            routesRemaker.ProcessPlugin(config.TdmPortNumber);
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config)
        {
            PriroraAssert.Assert(config != null);

            // The steps run in this order. Usage reports for every primary driver are refreshed,
            // then the MADI channel map is applied to the driver on config.TdmPortNumber if it is
            // a bridge. The detector and the Dante driver are updated next, and the route view is
            // closed last.
            resourcesUsageUpdater.UpdateAllReporterUsages();
            madiRouter.ApplyDualDomainConfiguration(config);
            deviceDetector.HandleDualDomainConfigChanged(config);
            configReapplier.ApplyDualDomainConfigToDanteDriver(config);
            routesRemaker.CloseView(config);
        }

        #endregion
    }
}
