/*
 * Reacts to changes of the dual-domain device configuration by saving routes before a change and
 * restoring device state after it. Its constructor registers it with the configuration provider,
 * which keeps only the first handler attached. Before a change it has the routes remaker cache the
 * current routes. After a change it reapplies the MADI channel split, reapplies configurations to
 * detected devices, reapplies the device config and then remakes the cached routes.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LiveDanteExpansionDualDomainConfigurationHandler :
        IHandlesDualDomainConfiguation,
        ILiveDanteExpansionInitComponent
    {
        private readonly LiveDanteExpansionMadiChannelsConfigurationApplier channelsConfigurationApplier;

        private readonly ConfiguredLiveDanteExpansionDetector deviceDetector;

        private readonly LiveDanteExpansionDualDomainDeviceConfigReapplier configReapplier;
        private readonly LiveDanteExpansionRoutesRemaker routesRemaker;

        [ImportingConstructor]
        public LiveDanteExpansionDualDomainConfigurationHandler(LiveDanteExpansionDualDomainConfigurationProvider configurationProvider,
            LiveDanteExpansionMadiChannelsConfigurationApplier channelsConfigurationApplier,
            ConfiguredLiveDanteExpansionDetector deviceDetector,
            LiveDanteExpansionDualDomainDeviceConfigReapplier configReapplier,
            LiveDanteExpansionRoutesRemaker routesRemaker)
        {
            this.channelsConfigurationApplier = channelsConfigurationApplier;
            this.deviceDetector = deviceDetector;
            this.configReapplier = configReapplier;
            this.routesRemaker = routesRemaker;
            configurationProvider.AttachConfigurationHandler(this);
        }

        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration)
        {
            routesRemaker.CacheRoutes();
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration)
        {
            PriroraAssert.Assert(configuration != null);
            // The applier's own ConfigurationChanged subscription has already run this once,
            // because the provider raises that event just before calling this method.
            channelsConfigurationApplier.ApplyConfiguration();
            deviceDetector.ReapplyConfigurationsToDevices(configuration);
            configReapplier.ApplyConfigurationToDevice(configuration);
            // Runs last, so the cached routes are remade on top of the settings just applied.
            routesRemaker.RemakeRoutes();
        }
    }
}
