/*
 * Reacts to dual-domain configuration changes on bridge ports by passing each change to the
 * resource-usage updater, channel applier, device detector, config reapplier and routes remaker.
 * Before a change it asks the remaker to extract memory for the affected TDM port. After the
 * change it runs five updates in a fixed order.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.AutoAdjustment;
using PRIRORA.Blacklight.Bridge.Config;

using PRIRORA.BlacklightIIBridge.DualDomain;

using PRIRORA.DualDomainRouting;

using PRIRORA.UtilsLib;


namespace Blacklight.Bridge
{
	[Export(typeof(IBlacklightBridgeInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class BridgeDualDomainConfigurationHandler :
		IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
	{
		private readonly BridgeResourcesUsageUpdater activePortDrivers;
		private readonly BridgeChannelsConfigurationApplier blacklightPortDrivers;
		private readonly ConfiguredBridgeDeviceDetector configuredDevices;
		private readonly BridgeDeviceConfigReapplier deviceConfigReapplier;
		private readonly BlacklightBridgeRoutesRemaker routesRemaker;


		/// <summary>
		/// MEF can call this private constructor because it is marked as the importing constructor.
		/// </summary>
		[ImportingConstructor]
		private BridgeDualDomainConfigurationHandler(
			BlacklightBridgeConfigurationManager configurationManager,
			BridgeResourcesUsageUpdater activePortDrivers,
			BridgeChannelsConfigurationApplier blacklightPortDrivers,
			ConfiguredBridgeDeviceDetector configuredDevices,
			BridgeDeviceConfigReapplier deviceConfigReapplier,
			BlacklightBridgeRoutesRemaker routesRemaker)
		{
			this.activePortDrivers = activePortDrivers;
			this.blacklightPortDrivers = blacklightPortDrivers;
			this.configuredDevices = configuredDevices;
			this.deviceConfigReapplier = deviceConfigReapplier;
			this.routesRemaker = routesRemaker;

			// This call comes last, so every field is already assigned when the instance is handed
			// to the configuration manager.
			configurationManager.SplitTextFile(this);
		}


		public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config)
		{
			// Only the TDM port number of the incoming configuration is used here.
			this.routesRemaker.ExtractMemory(config.TdmPortNumber);
		}


		public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config)
		{
			PriroraAssert.Assert(config != null);

			// Reporters for all primary port drivers are refreshed, not only the changed port's.
			// The routes remaker runs last, after the device configurations have been applied.
			this.activePortDrivers.UpdateAllReporters();
			this.blacklightPortDrivers.ApplyConfiguration(config);
			this.configuredDevices.ReapplyConfigurationsToDevices(config);
			this.deviceConfigReapplier.ApplyConfigurationsToDevices(config);
			this.routesRemaker.ResolveEditor(config);
		}
	}
}
