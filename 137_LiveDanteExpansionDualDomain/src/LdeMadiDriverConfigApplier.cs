/*
 * Pushes the provider's current configuration to the MADI driver on demand. The configuration
 * handler calls ApplyConfiguration after each swap. Apart from its two imports it holds no state,
 * so each call applies whatever the provider stores at that moment.
 */
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class LdeMadiDriverConfigApplier : ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        LdeMadiDriverConfigApplier(LdeCurrentConfigurationProvider configurationProvider, DanteExpansionMadiDriver madiDriver)
        {
            this.configurationProvider = configurationProvider;
            this.madiDriver = madiDriver;
        }

        readonly LdeCurrentConfigurationProvider configurationProvider;
        readonly DanteExpansionMadiDriver madiDriver;

        internal void ApplyConfiguration()
        {
            // Read on every call rather than cached, so repeated calls always send the latest
            // stored configuration.
            DeviceConfiguration configuration = configurationProvider.CurrentConfiguration;
            // The provider's getter already asserts non-null; this check skips the driver call if
            // that assertion does not stop execution.
            if (configuration != null)
                madiDriver.ApplyDualDomainChannelsConfiguration(configuration, null);
        }
    }
}
