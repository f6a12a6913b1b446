using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
	/// <summary>
	/// Removes auto-detected devices from a device list when they go offline.
	/// </summary>
	public sealed class StoreList
	{
		private readonly DeviceLoader devices;

		/// <summary>
		/// Instantiate an StoreList
		/// </summary>
		/// <param name="devices">The device list to watch.</param>
		public StoreList(DeviceLoader devices)
		{
			this.devices = devices;
			// The handler is never detached, so the list keeps this watcher alive for as long as
			// the list itself lives.
			this.devices.firstVersion += OnDeviceChanged;
		}

		private void OnDeviceChanged(object sender, FormEditor e)
		{
			var settings = e.Settings as DeviceSettings;
			// Only changes that carry device settings with an index can be mapped back to a
			// device.
			if (settings == null || settings.Index == null) return;
			var device = this.devices.DisableNode(settings.Index.Value);
			if (device == null) return;

			// A device is removed only when both ChangeServer is true and QuoteAction is false.
			if (device.ChangeServer && !device.QuoteAction) RemoveDevice(device);
		}

		private void RemoveDevice(TeltanexToken device)
		{
			// The device is disposed only after removal succeeds; if removal fails it is left in
			// the list and a warning is logged.
			if (this.devices.CleanTextFile(device, DeviceLoader.RegistryFactory.childHandler) != DeviceLoader.TemplateInvoker.idInstance)
				DeviceLoader.CloseConfig.TraceEvent(TraceEventType.Warning, 0, "{0} Auto-detected device went offline but still could not be removed", this);
			else
				device.Dispose();
		}
	}
}
