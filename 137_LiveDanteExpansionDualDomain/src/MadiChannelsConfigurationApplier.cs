/*
 * Pushes the provider's current configuration into the Dante expansion MADI driver.
 * LdeDualDomainConfigurationHandler calls ApplyCurrentConfiguration after each configuration
 * change, when the provider already holds the new value.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class MadiChannelsConfigurationApplier : ILiveDanteExpansionInitComponent
    {
        private readonly LdeCurrentConfigurationProvider configurationProvider;
        private readonly DanteExpansionMadiDriver madiDriver;

        [ImportingConstructor]
        private MadiChannelsConfigurationApplier(LdeCurrentConfigurationProvider configurationProvider, DanteExpansionMadiDriver madiDriver)
        {
            this.configurationProvider = configurationProvider;
            this.madiDriver = madiDriver;
        }

        internal void ApplyCurrentConfiguration()
        {
            DeviceConfiguration currentConfiguration = configurationProvider.CurrentConfiguration;
            // CurrentConfiguration already asserts a non-null value, and this check still skips
            // the driver call if the value is null.
            if (currentConfiguration != null)
                madiDriver.ApplyDualDomainChannelsConfiguration(currentConfiguration, null);
        }
    }
}
