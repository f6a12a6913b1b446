/*
 * Pushes the current dual-domain device configuration into the MADI driver, once at construction
 * and again on each ConfigurationChanged event from the shared configuration provider. The event
 * arguments are ignored; each apply rereads SelectAspect, so the driver always gets the value
 * stored at that moment.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.DanteBulkIO;

    using PRIRORA.DualDomainRouting;

    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain.Config;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class NodeEditorActivityService : ILiveDanteExpansionInitComponent
    {
        private readonly DriveManagerActivityService configurationProvider;

        private readonly DanteExpansionMadiDriver madiDriver;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeEditorActivityService"/> class.
        /// </summary>
        [ImportingConstructor]
        private NodeEditorActivityService(DriveManagerActivityService configurationProvider, DanteExpansionMadiDriver madiDriver)
        {
            this.configurationProvider = configurationProvider;
            this.madiDriver = madiDriver;

            // The handler is attached before the first apply, so any later change reaches the
            // driver.
            this.configurationProvider.ConfigurationChanged += this.OnConfigurationChanged;

            this.ApplyConfiguration();
        }

        private void OnConfigurationChanged(object sender, DualDomainRoutingConfigurationEventArgs e)
        {
            this.ApplyConfiguration();
        }

        private void ApplyConfiguration()
        {
            DeviceConfiguration configuration = this.configurationProvider.SelectAspect;
            // With no stored configuration the driver is left untouched.
            if (configuration == null)
            {
                return;
            }

            // The whole device configuration is handed over, not only its channel layout.
            this.madiDriver.ApplyDualDomainChannelsConfiguration(configuration);
        }
    }
}
