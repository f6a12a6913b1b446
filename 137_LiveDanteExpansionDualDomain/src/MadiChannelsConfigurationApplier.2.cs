/*
 * Pushes the LDE's current dual-domain channels configuration to the expansion MADI driver. It
 * does this once at construction and again after every ConfigurationChanged from the configuration
 * provider. Because the provider raises that event only for a stored value that differs, the
 * driver is not re-sent identical configurations after the first apply.
 */
namespace LiveDanteExpansion.DualDomain
{
    #region Using Directives

    using System.ComponentModel.Composition;

    using PRIRORA.DanteBulkIO;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;

    #endregion

    /// <summary>
    /// Applies the current dual-domain channels configuration to the expansion MADI driver.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class MadiChannelsConfigurationApplier : ILiveDanteExpansionInitComponent
    {
        #region Private Fields

        /// <summary>
        /// Read on every apply. The event arguments are never used.
        /// </summary>
        private readonly LdeCurrentConfigurationProvider ledDualDomainDeviceConfig;

        private readonly DanteExpansionMadiDriver madiDriver;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Private, so only MEF creates it.
        /// </summary>
        [ImportingConstructor]
        private MadiChannelsConfigurationApplier(
            LdeCurrentConfigurationProvider ledDualDomainDeviceConfig, 
            DanteExpansionMadiDriver madiDriver)
        {
            this.ledDualDomainDeviceConfig = ledDualDomainDeviceConfig;
            this.madiDriver = madiDriver;

            // Subscribe to config changes
            ledDualDomainDeviceConfig.ConfigurationChanged += this.HandleConfigurationChanged;
            // The initial apply covers the configuration stored before this subscriber existed,
            // which the provider never announces.
            this.ApplyConfiguration();
        }

        #endregion

        #region Methods

        private void HandleConfigurationChanged(object sender, DualDomainRoutingConfigurationEventArgs eventArgs)
        {
            this.ApplyConfiguration();
        }

        private void ApplyConfiguration()
        {
            var config = this.ledDualDomainDeviceConfig.CurrentConfiguration;
            // CurrentConfiguration asserts non-null, so this branch only matters if that assertion
            // does not stop execution.
            if (config == null)
            {
                return;
            }
            this.madiDriver.ApplyDualDomainChannelsConfiguration(config, null);
        }

        #endregion
    }
}
