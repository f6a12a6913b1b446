/*
 * Pushes the provider's current dual-domain channel split to the expansion MADI driver. It applies
 * the split once in the constructor and again on each ConfigurationChanged event. The
 * configuration handler also calls ApplyConfiguration directly after a change, so a single change
 * reaches the driver twice: first from the event, then from the handler.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LiveDanteExpansionMadiChannelsConfigurationApplier :
        ILiveDanteExpansionInitComponent
    {
        private readonly LiveDanteExpansionDualDomainConfigurationProvider configurationProvider;
        private readonly DanteExpansionMadiDriver madiDriver;

        [ImportingConstructor]
        private LiveDanteExpansionMadiChannelsConfigurationApplier(LiveDanteExpansionDualDomainConfigurationProvider configurationProvider,
            DanteExpansionMadiDriver madiDriver)
        {
            this.configurationProvider = configurationProvider;
            this.madiDriver = madiDriver;
            this.configurationProvider.ConfigurationChanged += HandleConfigurationChanged;
            // Applies whatever the provider holds at this moment, which starts as its zero tie
            // line default.
            ApplyConfiguration();
        }

        private void HandleConfigurationChanged(object sender, EventArgs e)
        {
            ApplyConfiguration();
        }

        internal void ApplyConfiguration()
        {
            DeviceConfiguration configuration = configurationProvider.CurrentConfiguration;
            if (configuration != null)
            {
                madiDriver.ApplyDualDomainChannelsConfiguration(configuration, null);
            }
        }
    }
}
