/*
 * Pushes the provider's current LDE configuration to the MADI driver. This happens once at
 * construction, again on each ConfigurationChanged event, and whenever LdeConfigurationHandler
 * calls ApplyConfiguration directly.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TalbeVik;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Applies the Live Dante Expansion device configuration provided by the
    /// <see cref="LdeCurrentConfigurationProvider"/> to the MADI driver.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LdeMadiChannelsConfigurationApplier : ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeMadiChannelsConfigurationApplier(LdeCurrentConfigurationProvider provider, DanteExpansionMadiDriver driver)
        {
            configurationProvider = provider;
            madiDriver = driver;

            configurationProvider.ConfigurationChanged += OnConfigurationChanged;
            // Applying right after subscribing means the driver starts with the provider's current
            // configuration, which is the default until a change is stored.
            ApplyConfiguration();
        }

        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            ApplyConfiguration();
        }

        internal void ApplyConfiguration()
        {
            var configurationData = configurationProvider.CurrentConfiguration;
            // Nothing is sent to the driver when no configuration is returned.
            if (configurationData != null)
            {
                madiDriver.ApplyDualDomainChannelsConfiguration(configurationData, null);
            }
        }

        private readonly LdeCurrentConfigurationProvider configurationProvider;
        private readonly DanteExpansionMadiDriver madiDriver;
    }
}
