/*
 * Represents one offline device configuration: a fixed uid, a DeviceLink and the driver currently
 * linked. The constructor and DetachMethod switch LinkedDevice only after the link's DetachMethod
 * accepts the driver. The LinkedDevice setter moves the HasBeenBrowsedChanged subscription, passes
 * the new driver to the link's CheckAction, and raises IsNetworkedChanged when the browsed state
 * changes. Dispose clears subscribers and unlinks the driver.
 */
using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	internal sealed class OutlineResolverBuilderType : IDisposable, ISpecifiesOfflineDevice
	{
		private readonly ushort uid;

		private readonly DeviceLink deviceLink;

		private DanteDeviceDriver linkedDevice;


		public PRIRORA.TempestDante.IODevice.DanteDeviceDriver LinkedDevice
		{
			get
			{
				return this.linkedDevice;
			}
			private set
			{
				// Reassigning the same instance returns early, so the subscription is not
				// duplicated and no event is raised.
				if (object.ReferenceEquals(this.linkedDevice, value))
				{
					return;
				}
				// A null driver counts as not browsed. Linking a browsed driver where none was, or
				// unlinking a browsed one, raises IsNetworkedChanged; swapping one browsed driver
				// for another does not.
				bool wasBrowsed = false;
				bool isBrowsed = false;
				DanteDeviceDriver previousDevice = this.linkedDevice;
				if (previousDevice != null)
				{
					previousDevice.HasBeenBrowsedChanged -= new EventHandler(this.OnHasBeenBrowsedChanged);
					wasBrowsed = previousDevice.HasBeenBrowsed;
				}
				this.linkedDevice = value;
				if (this.linkedDevice != null)
				{
					isBrowsed = this.linkedDevice.HasBeenBrowsed;
					this.linkedDevice.HasBeenBrowsedChanged += new EventHandler(this.OnHasBeenBrowsedChanged);
					this.deviceLink.CheckAction(this.linkedDevice);
				}
				if (wasBrowsed != isBrowsed)
				{
					this.OnIsNetworkedChanged();
				}
			}
		}

		private DeviceSettings LinkedDeviceSettings
		{
			get
			{
				return this.LinkedDevice.Settings;
			}
		}

		public OutlineResolverBuilderType(ushort uid, DanteDeviceDriver device)
		{
			this.uid = uid;
			this.deviceLink = new DeviceLink(device);
			// A driver the link rejects makes construction fail with ArgumentException, and
			// LinkedDevice is then never set.
			if (!this.deviceLink.DetachMethod(device))
			{
				throw new ArgumentException("Device can not be linked", "device");
			}
			this.LinkedDevice = device;
		}

		public bool DetachMethod(DanteDeviceDriver device)
		{
			// Returns false with no change when the driver equals the current one or the link
			// rejects it. LinkedDevice must be non-null here, which holds from construction until
			// Dispose.
			if (this.LinkedDevice.Equals(device) || !this.deviceLink.DetachMethod(device))
			{
				return false;
			}
			this.LinkedDevice = device;
			return true;
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Subscribers are cleared first, so unlinking the driver next drops the
				// browsed-changed subscription without notifying anyone.
				this.IsNetworkedChanged = null;
				this.LinkedDevice = null;
			}
		}

		private void OnIsNetworkedChanged()
		{
			EventHandler<ConfigurationEventArgs> eventHandler = this.IsNetworkedChanged;
			if (eventHandler != null)
			{
				eventHandler(this, new ConfigurationEventArgs(this.Uid, this.LinkedDevice));
			}
		}

		private void OnHasBeenBrowsedChanged(object sender, EventArgs e)
		{
			this.OnIsNetworkedChanged();
		}

		public override string ToString()
		{
			return string.Format("TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]", this.Uid, this.LinkedDevice);
		}

		public ushort Uid
		{
			get
			{
				return this.uid;
			}
		}

		public bool IsNetworked
		{
			get
			{
				DanteDeviceDriver linkedDevice = this.LinkedDevice;
				if (linkedDevice == null)
				{
					return false;
				}
				else
				{
					return linkedDevice.HasBeenBrowsed;
				}
			}
		}

		public IDeviceLink DeviceLink
		{
			get
			{
				return this.deviceLink;
			}
		}

		public PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.OfflineDeviceSettings Settings
		{
			get
			{
				// Each read builds a new OfflineDeviceSettings from the linked driver's current
				// Settings.
				return new PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.OfflineDeviceSettings(this.LinkedDeviceSettings);
			}
		}

		public bool WasEverNetworked
		{
			get
			{
				return this.DeviceLink.HasEverResolved;
			}
		}

		public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;
	}
}
