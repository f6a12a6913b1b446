/*
 * Holds one offline configuration, identified by a uid, bound to a device driver, and tracks two
 * things: whether that driver is networked (has been browsed) and whether it ever was. Link swaps
 * the bound driver. It moves the HasBeenBrowsedChanged subscription from the old driver to the new
 * one, updates the ever-networked flag and raises IsNetworkedChanged when the networked state
 * differs between them. The constructor and OrderToolbar both need deviceLink.DisconnectBitmap to
 * accept a driver before it is linked. Dispose drops subscribers and links null.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	internal sealed class OfflineSetupDeviceConfiguration : IDisposable, ISpecifiesOfflineDevice
	{
		private readonly ushort uid;
		private readonly DeviceLink deviceLink;
		private DanteDeviceDriver linkedDevice;
		/// <summary>
		/// Sticky flag: once true it stays true, except when Link is given an explicit false, as
		/// Dispose does.
		/// </summary>
		private bool wasEverNetworked;

		public ushort Uid => uid;

		public IDeviceLink DeviceLink => deviceLink;

		/// <summary>
		/// A new settings snapshot is built on every read from the currently linked driver.
		/// </summary>
		public OfflineDeviceSettings Settings => new OfflineDeviceSettings(LinkedSettings, WasEverNetworked);

		private DeviceSettings LinkedSettings => ((DeviceDriverBase)LinkedDevice).Settings;

		public DanteDeviceDriver LinkedDevice => linkedDevice;

		public bool IsNetworked
		{
			get
			{
				DanteDeviceDriver device = LinkedDevice;
				return device != null && device.HasBeenBrowsed;
			}
		}

		public bool WasEverNetworked => wasEverNetworked;

		public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

		public OfflineSetupDeviceConfiguration(ushort uid, DanteDeviceDriver device, bool? wasEverNetworked = default(bool?))
		{
			this.uid = uid;
			deviceLink = new DeviceLink(device);
			// The link must accept the device before anything is subscribed; on refusal the
			// constructor throws and no handler is attached.
			if (!deviceLink.DisconnectBitmap(device))
			{
				throw new ArgumentException("Device can not be linked", "device");
			}
			Link(device, wasEverNetworked);
		}

		private void Link(DanteDeviceDriver device, bool? everNetworked)
		{
			// Relinking the same driver, including null to null, returns early, so the handler is
			// never subscribed twice and no event fires.
			if (linkedDevice == device)
			{
				return;
			}
			bool wasNetworked = false;
			bool isNetworked = false;
			DanteDeviceDriver previousDevice = linkedDevice;
			if (previousDevice != null)
			{
				previousDevice.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
				wasNetworked = previousDevice.HasBeenBrowsed;
			}
			linkedDevice = device;
			// An explicit value overrides the flag outright; with no value the flag is only ORed
			// with the new driver's browsed state. Example: flag true with explicit false gives
			// false; flag false with no value and a browsed driver gives true.
			if (everNetworked.HasValue)
			{
				wasEverNetworked = everNetworked.Value;
			}
			if (linkedDevice != null)
			{
				if (!everNetworked.HasValue)
				{
					wasEverNetworked = wasEverNetworked || linkedDevice.HasBeenBrowsed;
				}
				isNetworked = linkedDevice.HasBeenBrowsed;
				linkedDevice.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
				deviceLink.AllocateBookmark(linkedDevice);
			}
			// The event fires only when the networked state differs across the swap. Old driver
			// browsed and new driver null fires; two unbrowsed drivers stay silent.
			if (wasNetworked != isNetworked)
			{
				OnIsNetworkedChanged();
			}
		}

		public bool OrderToolbar(DanteDeviceDriver device, bool? everNetworked = default(bool?))
		{
			// Returns false and changes nothing when the driver is already linked or the link
			// refuses it; returns true after relinking.
			if (LinkedDevice.Equals(device) || !deviceLink.DisconnectBitmap(device))
			{
				return false;
			}
			Link(device, everNetworked);
			return true;
		}

		private void OnIsNetworkedChanged()
		{
			IsNetworkedChanged?.Invoke(this, new ConfigurationEventArgs(Uid, LinkedDevice));
		}

		private void OnHasBeenBrowsedChanged(object sender, EventArgs e)
		{
			DanteDeviceDriver danteDeviceDriver = sender as DanteDeviceDriver;
			if (danteDeviceDriver != null)
			{
				// A browse change can set the sticky flag but never clears it. The event is raised
				// on every change in either direction, even when the sender is not a driver.
				wasEverNetworked |= danteDeviceDriver.HasBeenBrowsed;
			}
			OnIsNetworkedChanged();
		}

		public override string ToString()
		{
			return string.Format("TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]", Uid, LinkedDevice);
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Subscribers are dropped first, so the final unlink notifies no one. Link(null,
				// false) then unsubscribes from the driver and resets the ever-networked flag.
				IsNetworkedChanged = null;
				Link(null, false);
			}
		}
	}
}
