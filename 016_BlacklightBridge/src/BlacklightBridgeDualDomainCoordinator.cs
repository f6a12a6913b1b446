/*
 * Reacts to dual-domain configuration changes by driving the bridge collaborators in a fixed
 * sequence. Construction stores five shared collaborators, then registers the instance with the
 * configuration manager through EditDomain. Before a change, the routes remaker extracts the
 * domain for the config's TDM port. After the change, reporter usages are refreshed and MADI
 * domains applied. The detector and the Dante driver reapplier are then informed, and routes are
 * rebuilt last through OrderPath.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.AutoAdjustment;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
  [Export(typeof(IBlacklightBridgeInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class BlacklightBridgeDualDomainCoordinator : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
  {
    private readonly BlacklightBridgeResourcesUsageUpdater resourcesUsageUpdater;
    private readonly BlacklightBridgeMadiDomainsApplier madiDomainsApplier;
    private readonly ConfiguredBridgeDeviceDetector deviceDetector;
    private readonly BlacklightBridgeDeviceConfigReapplier deviceConfigReapplier;
    private readonly BlacklightBridgeRoutesRemaker routesRemaker;

    [ImportingConstructor]
    private BlacklightBridgeDualDomainCoordinator(BlacklightBridgeConfigurationManager configurationManager, BlacklightBridgeResourcesUsageUpdater usageUpdater, BlacklightBridgeMadiDomainsApplier domainsApplier, ConfiguredBridgeDeviceDetector bridgeDeviceDetector,
           BlacklightBridgeDeviceConfigReapplier configReapplier, BlacklightBridgeRoutesRemaker remaker) {
      resourcesUsageUpdater = usageUpdater;
      madiDomainsApplier = domainsApplier;
      deviceDetector = bridgeDeviceDetector;
      deviceConfigReapplier = configReapplier;
      routesRemaker = remaker;
      // Registration comes after every field is assigned, so a callback made during EditDomain
      // finds no unset collaborator.
      configurationManager.EditDomain(this);
    }
    /// <summary>
    /// Pairs with OrderPath below: the domain for the old config's TDM port is extracted before the
    /// change, and paths are ordered again once the new config is in place.
    /// </summary>
    public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config) {
      routesRemaker.ExtractDomain(config.TdmPortNumber);
    }
    public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config) {
      PriroraAssert.Assert(config != null);
      resourcesUsageUpdater.UpdateAllReporterUsages();
      madiDomainsApplier.ApplyDualDomainConfiguration(config);
      deviceDetector.HandleDualDomainConfigChanged(config);
      deviceConfigReapplier.ApplyDualDomainConfigToDanteDriver(config);
      // Routes are rebuilt last, after usages, MADI domains, the detector and the Dante driver all
      // reflect the new config.
      routesRemaker.OrderPath(config);
    }
  }
}
