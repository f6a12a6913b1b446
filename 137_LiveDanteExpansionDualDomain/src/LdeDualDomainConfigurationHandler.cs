using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain {
  /// <summary>
  /// This component ensures that the DanteBulkIO MadiDriver is configured according to the VTL/DDR configuration and that remote terminal connectivity is then updated.
  /// </summary>
  [Export(typeof(ILiveDanteExpansionInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class LdeDualDomainConfigurationHandler : IHandlesDualDomainConfiguation, ILiveDanteExpansionInitComponent {

    /// <summary>
    /// Component constructor.
    /// </summary>
    /// <param name="configurationProvider">
    /// The provider of the local device configuration, to which this instance attaches itself as handler.
    /// </param>
    /// <param name="madiDriverConstrainer"> The Dual-Domain Driver component.</param>
    /// <param name="deviceDetector"> The DDR Configuration provider component.</param>
    /// <param name="deviceConfigReapplier"> The driver that applies configuration from the Dante Device.</param>
    /// <param name="routesRemaker">
    /// Remaker of static routes affected by changes to VTL and DDR config.
    /// </param>
    [ImportingConstructor]
    public LdeDualDomainConfigurationHandler(
        LdeCurrentConfigurationProvider configurationProvider, LdeMadiDriverConstrainer madiDriverConstrainer, 
        ConfiguredLiveDanteExpansionDetector deviceDetector, LdeDeviceConfigReapplier deviceConfigReapplier,
        LdeRoutesRemaker routesRemaker) {
      // The configuration provider is not kept; this instance only registers itself with it.
      this.madiDriverConstrainer   = madiDriverConstrainer;
      this.deviceDetector   = deviceDetector;
      this.deviceConfigReapplier = deviceConfigReapplier;
      this.routesRemaker = routesRemaker;

      // The provider keeps only the first handler attached; later attempts are logged and ignored.
      configurationProvider.AttachConfigurationHandler(this);
    }

    /// <summary>
    /// Routes are cached before the configuration is stored, while they still describe the old
    /// split.
    /// </summary>
    public void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration) {
      routesRemaker.CacheRoutesToRemake();
    }

    /// <summary>
    /// Order matters: driver first, then detector, then the Dante driver, and routes are remade
    /// only after all three have taken the new configuration.
    /// </summary>
    public void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration) {
      PriroraAssert.Assert(configuration != null);

      madiDriverConstrainer.ApplyCurrentConfiguration();
      deviceDetector.HandleDualDomainConfigChanged(configuration);
      deviceConfigReapplier.ApplyDualDomainConfigToDanteDriver(configuration);
      routesRemaker.RemakeCachedRoutes();
    }

    /// <summary>MADI Driver component to constrain VTL capacity from.</summary>
    readonly LdeMadiDriverConstrainer madiDriverConstrainer;

    /// <summary>Component that distributes configuration changes to its handlers.</summary>
    readonly ConfiguredLiveDanteExpansionDetector deviceDetector;

    /// <summary>Driver for the device to configure per VTL/DDR device configuration.</summary>
    readonly LdeDeviceConfigReapplier deviceConfigReapplier;

    /// <summary>Remaker of static routes affected by changes to VTL and DDR configuration.</summary>
    readonly LdeRoutesRemaker routesRemaker;
  }
}
