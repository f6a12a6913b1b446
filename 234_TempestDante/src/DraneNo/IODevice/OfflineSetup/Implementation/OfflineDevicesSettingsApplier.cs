/*
 * Turns stored offline device settings into registered devices. The collection overload applies
 * each entry in turn and discards the results. The single-entry overload loads an editor device
 * from the linked settings and adds it to the registry, along with the flag for whether that
 * device was ever browsed.
 */
using System.ComponentModel.Composition;
using PRIRORA;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;
using PRIRORA.DraneNo.IODevice;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IAppliesOfflineDevicesSettings))]
	internal sealed class OfflineDevicesSettingsApplier : IAppliesOfflineDevicesSettings
	{
		private readonly MenuManagerMemoryResolver deviceLoader;
		private readonly NetworkLoaderMemoryResolver deviceRegistry;

		[ImportingConstructor]
		private OfflineDevicesSettingsApplier(MenuManagerMemoryResolver deviceLoader, NetworkLoaderMemoryResolver deviceRegistry)
		{
			this.deviceLoader = deviceLoader;
			this.deviceRegistry = deviceRegistry;
		}

		public void ApplySettings(OfflineDeviceSettingsCollection settings)
		{
			foreach (var current in settings)
				ApplySettings(current);
		}

		public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
		{
			var deviceSettings = offlineDeviceSettings.LinkedDeviceSettings;
			// An entry without linked settings, or whose load yields null, returns null and
			// registers nothing, so the collection loop just moves on to the next entry.
			if (deviceSettings == null) return null;
			var device = deviceLoader.LoadEditor(deviceSettings);
			if (device == null) return null;
			return deviceRegistry.AddDanteDevice(device, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
		}
	}
}
