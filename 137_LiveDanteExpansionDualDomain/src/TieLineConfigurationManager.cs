/*
 * Pushes the LDE provider's current configuration to the MADI driver. It applies once at
 * construction and again each time the provider raises ConfigurationChanged. The dual-domain
 * configuration handler also calls ApplyConfiguration directly after each change.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.BulkIO;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain.Config;

    /// <summary>
    /// Manages LDE tie line configuration.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class TieLineConfigurationManager : ILiveDanteExpansionInitComponent
    {
        private readonly LdeConfigurationProvider configurationProvider;
        private readonly DanteExpansionMadiDriver madiDriver;

        [ImportingConstructor]
        private TieLineConfigurationManager(LdeConfigurationProvider configurationProvider, DanteExpansionMadiDriver madiDriver)
        {
            this.configurationProvider = configurationProvider;
            this.madiDriver = madiDriver;

            this.configurationProvider.ConfigurationChanged += this.OnConfigurationChanged;
            // Applies without waiting for a change event, so the driver starts with whatever the
            // provider holds now, which is its default configuration until the first change.
            this.ApplyConfiguration();
        }

        private void OnConfigurationChanged(object? sender, EventArgs e) => this.ApplyConfiguration();

        internal void ApplyConfiguration()
        {
            DeviceConfiguration? configuration = this.configurationProvider.CurrentConfiguration;
            // The provider sets a configuration in its constructor and stores only non-null ones,
            // and CurrentConfiguration asserts one exists, so this check is a guard only.
            if (configuration != null)
            {
                // The driver's return value is discarded.
                _ = this.madiDriver.ApplyDualDomainChannelsConfiguration(configuration);
            }
        }
    }
}
