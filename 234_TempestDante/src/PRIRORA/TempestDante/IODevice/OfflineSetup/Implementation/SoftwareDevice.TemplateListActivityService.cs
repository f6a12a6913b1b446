/*
 * Keeps each device's domain grouping in step with the offline configurations. For every add,
 * update and delete the configurator raises, it assigns the device's address to the grouping ID of
 * an origin. Newly configured devices go to the Local origin group. A device that loses its
 * configuration goes to the File origin group: that is the old device in an update or the device
 * in a delete. Null devices are skipped.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using SolraLor.Domains;
	using PRIRORA.IODevice;
	using System.ComponentModel.Composition;

	[Export(typeof(IOfflineSetupInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class TemplateListActivityService : IOfflineSetupInitComponent
	{
		private const DeviceOrigin ConfiguredOrigin = DeviceOrigin.Local;
		private const DeviceOrigin UnconfiguredOrigin = DeviceOrigin.File;
		private readonly IProvidesGroupingIds groupingIds;
		private readonly DomainsManager domainsManager;

		[ImportingConstructor]
		private TemplateListActivityService(IConfiguresOfflineDevices configurator, IProvidesGroupingIds groupingIds, DomainsManager domainsManager)
		{
			this.groupingIds = groupingIds;
			this.domainsManager = domainsManager;
			configurator.ConfigurationAdded += OnConfigurationAdded;
			configurator.ConfigurationUpdated += OnConfigurationUpdated;
			configurator.ConfigurationDeleted += OnConfigurationDeleted;
		}

		private void AssignToGroup(DanteDeviceDriver device, DeviceOrigin origin)
		{
			if (device == null)
			{
				return;
			}
			domainsManager.AssignToGroup(device.NetHost.Address, groupingIds.GetGroupingId(origin));
		}

		private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
		{
			AssignToGroup(e.Device, ConfiguredOrigin);
		}

		private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
		{
			// The old device is regrouped first, so when old and new are the same driver it ends
			// up in the configured group.
			AssignToGroup(e.OldDevice, UnconfiguredOrigin);
			AssignToGroup(e.Device, ConfiguredOrigin);
		}

		private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
		{
			AssignToGroup(e.Device, UnconfiguredOrigin);
		}
	}
}
