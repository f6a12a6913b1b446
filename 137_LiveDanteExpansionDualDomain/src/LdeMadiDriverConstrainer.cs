using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain {
  /// <summary>
  /// This component ensures that the DanteBulkIO MadiDriver is always constrained to LiveDanteExpansion-only.
  /// </summary>
  [Export]
  [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
  sealed class LdeMadiDriverConstrainer : ILiveDanteExpansionInitComponent {

    /// <summary>
    /// Taking both parts as imports means MEF has assigned the configuration before this
    /// constructor runs.
    /// </summary>
    [ImportingConstructor]
    LdeMadiDriverConstrainer(
        // requiring imports ensures that the desired ConstrainedDevice has been assigned by the time this constructor runs
        LdeCurrentConfigurationProvider provider, DanteExpansionMadiDriver driver) {
      configurationProvider   = provider;
      madiDriver = driver;
    }

    /// <summary>
    /// A null configuration is skipped, so the driver keeps whatever channel split it last
    /// received.
    /// </summary>
    internal void ApplyCurrentConfiguration() {
      var configuration = configurationProvider.CurrentConfiguration;
      if (configuration != null) {
        madiDriver.ApplyDualDomainChannelsConfiguration(configuration);
      }
    }

    /// <summary>The DanteExpansionMadiDriver to constrain.</summary>
    readonly DanteExpansionMadiDriver madiDriver;

    /// <summary>Provider of desired ConstrainedDevice state.</summary>
    readonly LdeCurrentConfigurationProvider configurationProvider;
  }
}
