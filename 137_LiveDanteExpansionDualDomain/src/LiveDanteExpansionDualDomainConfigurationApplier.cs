/*
 * Pushes the dual-domain channel configuration into the MADI driver, once at construction and
 * again each time the provider raises ConfigurationChanged. Both paths go through
 * ApplyConfiguration, which reads the provider's current Configuration rather than the event
 * argument.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante;

namespace LiveDanteExpansion.DualDomain;

[Export(typeof(ILiveDanteExpansionInitComponent))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class LiveDanteExpansionDualDomainConfigurationApplier : ILiveDanteExpansionInitComponent
{
    private readonly LiveDanteExpansionDualDomainConfigurationProvider configurationProvider;
    private readonly DanteExpansionMadiDriver madiDriver;

    [ImportingConstructor]
    private LiveDanteExpansionDualDomainConfigurationApplier(LiveDanteExpansionDualDomainConfigurationProvider configurationProvider, DanteExpansionMadiDriver madiDriver)
    {
        this.configurationProvider = configurationProvider;
        this.madiDriver = madiDriver;

        // The handler is attached before the first apply, so a change raised from here on also
        // reaches the driver.
        this.configurationProvider.ConfigurationChanged +=
            OnConfigurationChanged;

        // Covers the configuration the provider already held before this part was composed.
        ApplyConfiguration();
    }

    private void OnConfigurationChanged(object sender, DualDomainRoutingConfigurationEventArgs e)
    {
        ApplyConfiguration();
    }

    private void ApplyConfiguration()
    {
        var configuration = configurationProvider.Configuration;

        // A null configuration is skipped, and the driver keeps whatever it was last given.
        if (configuration != null)
            madiDriver.ApplyDualDomainChannelsConfiguration(configuration.ChannelsConfiguration);
    }
}
