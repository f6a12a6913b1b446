/*
 * Serves as the configuration handler, which it attaches to the shared configuration provider in
 * its constructor. Before a change it caches the routes currently in use. After a change it edits
 * the project, tells the configured-device detector, applies the new configuration to the Dante
 * driver and then remakes the cached routes.
 */
using System.ComponentModel.Composition;
using LiveDanteExpansion.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ILiveDanteExpansionInitComponent))]
	internal class ToolboxLayoutDriveConverter : IHandlesDualDomainConfiguation, ILiveDanteExpansionInitComponent
	{
		private readonly DeploymentHelperDriveConverter m_deploymentHelper;

		private readonly PRIRORA.LiveDanteExpansion.DualDomain.ConfiguredLiveDanteExpansionDetector m_configuredDetector;

		private readonly LdeDeviceConfigReapplier m_danteDriverConfigurer;

		private readonly AutoAdjustment.LdeRoutesRemaker m_routesRemaker;

		[ImportingConstructor]
		public ToolboxLayoutDriveConverter(ComponentOptionsDriveConverter configurationProvider, DeploymentHelperDriveConverter deploymentHelper, PRIRORA.LiveDanteExpansion.DualDomain.ConfiguredLiveDanteExpansionDetector configuredDetector, LdeDeviceConfigReapplier danteDriverConfigurer, AutoAdjustment.LdeRoutesRemaker routesRemaker)
		{
			m_deploymentHelper = deploymentHelper;
			m_configuredDetector = configuredDetector;
			m_danteDriverConfigurer = danteDriverConfigurer;
			m_routesRemaker = routesRemaker;
			// The provider keeps only the first handler attached, so if another handler registers
			// first, this one receives no notifications.
			configurationProvider.AttachConfigurationHandler(this);
		}

		public void HandleConfigurationChanging(
			ISpecifiesDualDomainDevice configuration)
		{
			// Caching runs while the old configuration is still stored, so the captured routes are
			// those in place before the change.
			m_routesRemaker.CacheRoutes();
		}

		public void HandleConfigurationChanged(
			ISpecifiesDualDomainDevice configuration)
		{
			PriroraAssert.Assert(configuration != null);
			m_deploymentHelper.EditProject();
			m_configuredDetector.HandleDualDomainConfigChanged(configuration);
			m_danteDriverConfigurer.ApplyDualDomainConfigToDanteDriver(configuration);
			// Remaking comes last, so routes are made again only after the driver has been given
			// the new configuration.
			m_routesRemaker.RemakeCachedRoutes();
		}
	}
}
