/*
 * Keeps domain grouping in step with offline device configurations. The constructor subscribes to
 * the added, updated and deleted events of the offline-device configurer. Each handler moves the
 * affected device's network address into the grouping id that the grouping-id provider returns for
 * one of two origins. Added devices and the new device of an update go to OfflineOrigin's group,
 * while deleted devices and the old device of an update go to OnlineOrigin's group.
 */
using System.ComponentModel.Composition;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IOfflineSetupInitComponent))]
	internal sealed class AddinManagerBuilderType : IOfflineSetupInitComponent
	{
		private const DeviceOrigin OfflineOrigin = (DeviceOrigin)1;

		private const DeviceOrigin OnlineOrigin = (DeviceOrigin)3;

		private readonly IProvidesGroupingIds groupingIds;

		private readonly DomainsManager domainsManager;

		[ImportingConstructor]
		private AddinManagerBuilderType(IConfiguresOfflineDevices offlineDevices, IProvidesGroupingIds groupingIds, DomainsManager domainsManager)
		{
			this.groupingIds = groupingIds;
			this.domainsManager = domainsManager;
			offlineDevices.ConfigurationAdded += new System.EventHandler<ConfigurationEventArgs>(this.OnConfigurationAdded);
			offlineDevices.ConfigurationUpdated += new System.EventHandler<ConfigurationChangeEventArgs>(this.OnConfigurationUpdated);
			offlineDevices.ConfigurationDeleted += new System.EventHandler<ConfigurationEventArgs>(this.OnConfigurationDeleted);
		}

		private void AssignToGroup(DanteDeviceDriver device, DeviceOrigin origin)
		{
			// Events may carry no device. A null device is skipped before NetHost is read, so a
			// one-sided update regroups only the device that is present.
			if (device == null)
			{
				return;
			}
			this.domainsManager.AssignToGroup(device.NetHost.Address, this.groupingIds.GetGroupingId(origin));
		}

		private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
		{
			this.AssignToGroup(e.Device, OfflineOrigin);
		}

		private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
		{
			// The old device is moved back to the online group before the new one joins the
			// offline group, so a replacement swaps membership between the two groups.
			this.AssignToGroup(e.OldDevice, OnlineOrigin);
			this.AssignToGroup(e.Device, OfflineOrigin);
		}

		private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
		{
			this.AssignToGroup(e.Device, OnlineOrigin);
		}
	}
}
