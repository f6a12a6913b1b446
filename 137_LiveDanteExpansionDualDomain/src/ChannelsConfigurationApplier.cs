/*
 * Pushes the provider's current dual-domain channel configuration to the MADI driver, once at
 * construction and again every time the provider raises ConfigurationChanged. It subscribes before
 * the first apply, so a change raised after construction also reaches the driver.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( ILiveDanteExpansionInitComponent ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class ChannelsConfigurationApplier : ILiveDanteExpansionInitComponent
    {
        readonly DeviceConfigurationProvider configurationProvider;
        readonly DanteExpansionMadiDriver madiDriver;

        #region Construction
        [ImportingConstructor]
        ChannelsConfigurationApplier( DeviceConfigurationProvider configurationProvider , DanteExpansionMadiDriver madiDriver )
        {
            this.configurationProvider = configurationProvider;
            this.madiDriver = madiDriver;

            this.configurationProvider.ConfigurationChanged += OnConfigurationChanged;
            this.ApplyConfiguration();
        }
        #endregion

        void OnConfigurationChanged( object sender , DualDomainRoutingConfigurationEventArgs e ) { this.ApplyConfiguration(); }

        #region Deployment
        void ApplyConfiguration()
        {
            var configuration = this.configurationProvider.CurrentConfiguration;

            // A null configuration is skipped, so the driver keeps whatever channel configuration
            // it last received.
            if (configuration != null) this.madiDriver.ApplyDualDomainChannelsConfiguration( configuration.ChannelsConfiguration );
        }
        #endregion
    }
}
