/*
 * Holds one offline device configuration, which pairs a numeric uid with a DanteDeviceDriver and a
 * DeviceLink that must accept that driver. The constructor and DeployDockingPane both ask the
 * DeviceLink first, then call SetLinkedDevice. SetLinkedDevice swaps the driver, moves the
 * HasBeenBrowsedChanged subscription to the new driver and updates the wasEverNetworked flag.
 * IsNetworked is read live from the driver, and IsNetworkedChanged is raised after swaps that
 * change browse state and after every browse change. Dispose drops all subscribers and unlinks the
 * driver.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using NetworkTypes.IODevice;
	using System;

	internal sealed class DiskScopeActivityService : IDisposable, ISpecifiesOfflineDevice
	{
		private readonly ushort uid;

		private readonly DeviceLink deviceLink;

		private TempestDante.IODevice.DanteDeviceDriver linkedDevice;

		/// <summary>
		/// Only grows while the linked driver gets browsed; it changes otherwise only when
		/// SetLinkedDevice is given an explicit value, as Dispose does with false.
		/// </summary>
		private bool wasEverNetworked;

		public DiskScopeActivityService(ushort uid, TempestDante.IODevice.DanteDeviceDriver device, bool? wasEverNetworked = null)
		{
			this.uid = uid;
			deviceLink = new DeviceLink(device);
			// A driver the link refuses makes the constructor throw, so no instance exists without
			// an accepted driver.
			if (!deviceLink.DeployDockingPane(device))
			{
				throw new ArgumentException("Device can not be linked", "device");
			}
			SetLinkedDevice(device, wasEverNetworked);
		}

		public ushort Uid
		{
			get
			{
				return uid;
			}
		}

		public IDeviceLink DeviceLink
		{
			get
			{
				return deviceLink;
			}
		}

		public OfflineDeviceSettings Settings
		{
			get
			{
				// Builds a new settings object on every read, from the driver's current Settings
				// and the flag.
				return new OfflineDeviceSettings(LinkedDeviceSettings, WasEverNetworked);
			}
		}

		private DeviceSettings LinkedDeviceSettings
		{
			get
			{
				return LinkedDevice.Settings;
			}
		}

		public TempestDante.IODevice.DanteDeviceDriver LinkedDevice
		{
			get
			{
				return linkedDevice;
			}
		}

		public bool IsNetworked
		{
			get
			{
				TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver = LinkedDevice;
				return danteDeviceDriver != null && danteDeviceDriver.HasBeenBrowsed;
			}
		}

		public bool WasEverNetworked
		{
			get
			{
				return wasEverNetworked;
			}
		}

		private void SetLinkedDevice(TempestDante.IODevice.DanteDeviceDriver device, bool? networked)
		{
			// Relinking the same driver, null to null included, returns here, so any explicit
			// networked value is ignored in that case.
			if (linkedDevice == device)
			{
				return;
			}
			bool wasNetworked = false;
			bool isNetworked = false;
			TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver = linkedDevice;

			if (danteDeviceDriver != null)
			{
				danteDeviceDriver.HasBeenBrowsedChanged -= OnLinkedDeviceHasBeenBrowsedChanged;
				wasNetworked = danteDeviceDriver.HasBeenBrowsed;
			}
			linkedDevice = device;

			// An explicit value replaces the flag outright; without one the flag is ORed with the
			// new driver's HasBeenBrowsed, so a true flag with an unbrowsed new driver stays true.
			if (networked.HasValue)
			{
				wasEverNetworked = networked.Value;
			}

			if (linkedDevice != null)
			{
				if (!networked.HasValue)
				{
					wasEverNetworked = (wasEverNetworked || linkedDevice.HasBeenBrowsed);
				}
				isNetworked = linkedDevice.HasBeenBrowsed;
				linkedDevice.HasBeenBrowsedChanged += OnLinkedDeviceHasBeenBrowsedChanged;
				deviceLink.QuoteOptions(linkedDevice);
			}
			// A missing driver counts as not browsed; an unbrowsed old driver and a browsed new
			// one raise the event, while two browsed drivers do not.
			if (wasNetworked != isNetworked)
			{
				OnIsNetworkedChanged();
			}
		}

		public bool DeployDockingPane(TempestDante.IODevice.DanteDeviceDriver device, bool? networked = null)
		{
			// Returns false and changes nothing when this driver is already linked or the
			// DeviceLink rejects it.
			if (LinkedDevice.Equals(device) || !deviceLink.DeployDockingPane(device))
			{
				return false;
			}
			SetLinkedDevice(device, networked);
			return true;
		}

		public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

		private void OnIsNetworkedChanged()
		{
			EventHandler<ConfigurationEventArgs> eventHandler = IsNetworkedChanged;
			if (eventHandler != null)
			{
				eventHandler(this, new ConfigurationEventArgs(Uid, LinkedDevice));
			}
		}

		private void OnLinkedDeviceHasBeenBrowsedChanged(object sender, EventArgs e)
		{
			TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver = sender as TempestDante.IODevice.DanteDeviceDriver;
			if (danteDeviceDriver != null)
			{
				// Only raises the flag: a driver that stops being browsed leaves it true, yet the
				// event still fires.
				wasEverNetworked |= danteDeviceDriver.HasBeenBrowsed;
			}
			OnIsNetworkedChanged();
		}

		public override string ToString()
		{
			return $"TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{Uid}][{LinkedDevice}]";
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				IsNetworkedChanged = null;
				// Subscribers are cleared first, so no outside handler hears this final unlink,
				// which also resets the flag to false.
				SetLinkedDevice(null, false);
			}
		}
	}
}
