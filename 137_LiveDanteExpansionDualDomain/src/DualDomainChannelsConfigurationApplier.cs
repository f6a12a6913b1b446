/*
 * Pushes the current dual-domain channels configuration into the MADI driver once at construction
 * and again on every ConfigurationChanged from the shared provider. Both paths go through
 * ApplyConfiguration, and a null current configuration is skipped.
 */
namespace LiveDanteExpansion.DualDomain
{
  using System.ComponentModel.Composition;
  using Config;
  using DanteBulkIO;
  using DualDomainRouting;
  using Driver;

  [Export(typeof(ILiveDanteExpansionInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DualDomainChannelsConfigurationApplier : ILiveDanteExpansionInitComponent
  {
    private readonly LdeCurrentConfigurationProvider configurationProvider;
    private readonly DanteExpansionMadiDriver madiDriver;

    [ImportingConstructor]
    private DualDomainChannelsConfigurationApplier(LdeCurrentConfigurationProvider configurationProvider,
      DanteExpansionMadiDriver madiDriver)
    {
      this.configurationProvider = configurationProvider;
      this.madiDriver = madiDriver;

      this.configurationProvider.ConfigurationChanged += OnConfigurationChanged;
      ApplyConfiguration();
    }

    private void OnConfigurationChanged(object sender, DualDomainRoutingConfigurationEventArgs e)
    {
      // The event arguments are ignored, and CurrentConfiguration is reread from the provider
      // instead.
      ApplyConfiguration();
    }

    private void ApplyConfiguration()
    {
      Config.DeviceConfiguration configuration = configurationProvider.CurrentConfiguration;

      // Only the channels part reaches the driver, while the device name and port number stay
      // behind.
      if (configuration != null) madiDriver.ApplyDualDomainChannelsConfiguration(configuration.ChannelsConfiguration);
    }
  }
}
