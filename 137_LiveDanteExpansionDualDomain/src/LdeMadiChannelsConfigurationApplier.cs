/*
 * Pushes the provider's current dual domain channel configuration to the MADI driver. It applies
 * once at construction, again on each ConfigurationChanged event, and whenever ApplyConfiguration
 * is called directly, as LdeConfigurationChangesHandler does. Each application reads the
 * configuration fresh from the provider, so repeated calls send the same current value.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Applies the current dual domain channels configuration to the LDE MADI ports.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LdeMadiChannelsConfigurationApplier : ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeMadiChannelsConfigurationApplier(
            LdeCurrentConfigurationProvider configurationProvider,
            DanteExpansionMadiDriver madiDriver)
        {
            this.configurationProvider = configurationProvider;
            this.madiDriver = madiDriver;
            this.configurationProvider.ConfigurationChanged += OnConfigurationChanged;
            // Sends whatever the provider holds at composition time to the driver, initially its
            // zero-count default, before any change event occurs.
            ApplyConfiguration();
        }


        private void OnConfigurationChanged(
            object sender,
            EventArgs e)
        {
            ApplyConfiguration();
        }

        internal void ApplyConfiguration()
        {
            DeviceConfiguration c = configurationProvider.CurrentConfiguration;
            if (c == null)
            {
                return;
            }

            madiDriver.ApplyDualDomainChannelsConfiguration(c, null);
        }

        private readonly LdeCurrentConfigurationProvider configurationProvider;
        private readonly DanteExpansionMadiDriver madiDriver;
    }
}
