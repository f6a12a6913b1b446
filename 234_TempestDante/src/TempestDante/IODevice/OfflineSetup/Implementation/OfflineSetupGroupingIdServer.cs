/*
 * Keeps each device's domain group in step with its offline-configuration status. Devices newly
 * covered by a configuration go to the grouping id for the offline origin, and devices leaving one
 * go back to the id for the physical origin. The constructor subscribes to the configurer's added,
 * updated and deleted events. As a shared part there is one instance and one set of subscriptions.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[Export(typeof(IOfflineSetupInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class OfflineSetupGroupingIdServer : IOfflineSetupInitComponent
	{
		private const DeviceOrigin OfflineOrigin = DeviceOrigin.Offline;
		private const DeviceOrigin PhysicalOrigin = DeviceOrigin.Physical;
		private readonly DomainsManager domainsManager;

		[ImportingConstructor]
		private OfflineSetupGroupingIdServer([Import] IConfiguresOfflineDevices offlineDevices)
		{
			domainsManager = CoreComponentsImporter.DomainsManager;
			offlineDevices.ConfigurationAdded += OnConfigurationAdded;
			offlineDevices.ConfigurationUpdated += OnConfigurationUpdated;
			offlineDevices.ConfigurationDeleted += OnConfigurationDeleted;
		}

		private void AssignToGroup(DanteDeviceDriver device, DeviceOrigin origin)
		{
			// A null device is ignored, so an update with an empty old or new side moves only the
			// other side.
			if (device == null)
			{
				return;
			}
			domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(origin));
		}

		private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
		{
			AssignToGroup(e.Device, OfflineOrigin);
		}

		private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
		{
			// On reassignment the previous driver returns to the physical group before the new
			// driver joins the offline group.
			AssignToGroup(e.OldDevice, PhysicalOrigin);
			AssignToGroup(e.Device, OfflineOrigin);
		}

		private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
		{
			AssignToGroup(e.Device, PhysicalOrigin);
		}
	}
}
