/*
 * Represents one offline configuration: a UID bound to the linked device driver, plus a DeviceLink
 * that decides whether a driver may be linked. The constructor and JoinVector accept a driver only
 * when ListProcess approves it. LinkDevice then moves the HasBeenBrowsedChanged subscription to
 * that driver, updates WasEverNetworked and raises IsNetworkedChanged when the networked state
 * differs. Dispose drops the event's subscribers and unlinks the driver.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.JalveVik.Device;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	internal sealed class VectorSettingsMemoryResolver : IDisposable, ISpecifiesOfflineDevice
	{
		readonly ushort                         _uid;
		readonly DeviceLink                     __deviceLink;
		DanteDeviceDriver                     _linkedDevice;

        public VectorSettingsMemoryResolver(ushort uid, DanteDeviceDriver device, bool? wasNetworked = null)
        {
			_uid = uid;
			__deviceLink = new DeviceLink(device);
			// Throws before linking, so a rejected driver never gets a subscription.
			if (!__deviceLink.ListProcess(device))
				throw new ArgumentException("Device can not be linked", nameof(device));
			LinkDevice(device, wasNetworked);
        }
        
        public ushort				Uid				=> _uid;
        public IDeviceLink			DeviceLink		=> __deviceLink;
        /// <summary>
        /// Builds a new settings object on every read and requires a linked device, since
        /// LinkedSettings dereferences LinkedDevice.
        /// </summary>
        public OfflineDeviceSettings Settings       => new OfflineDeviceSettings(LinkedSettings, WasEverNetworked);
        DeviceSettings LinkedSettings          => LinkedDevice.Settings;
        public DanteDeviceDriver   LinkedDevice     => _linkedDevice;
        public bool					IsNetworked		=> LinkedDevice?.HasBeenBrowsed == true;
        public bool					WasEverNetworked { get; private set; }

        void LinkDevice(DanteDeviceDriver newDevice, bool? newWasNetworked)
        {
			// Relinking the same instance returns early, so the handler is never subscribed twice.
			if (ReferenceEquals(_linkedDevice, newDevice))
				return;

            var oldIsNetworked  = false;
            var newIsNetworked  = false;
            var oldDevice       = _linkedDevice;
            if (oldDevice != null) {
				oldDevice.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
                oldIsNetworked = oldDevice.HasBeenBrowsed;
            }

            _linkedDevice = newDevice;
			// An explicit value replaces the history. Null keeps the history and only ORs in the
			// new device's browsed state, so false plus a browsed device gives true.
			if (newWasNetworked != null) {
				WasEverNetworked = newWasNetworked.Value;
			}
            if (_linkedDevice != null) {
				if (newWasNetworked == null) {
					WasEverNetworked    = WasEverNetworked || _linkedDevice.HasBeenBrowsed;
				}
                newIsNetworked      = _linkedDevice.HasBeenBrowsed;
				_linkedDevice.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
				__deviceLink.ExtractComponent(_linkedDevice);
            }
            // Compares the old and new browsed states, so unlinking a browsed device, where the
            // new state is false, raises the event.
            if (oldIsNetworked != newIsNetworked)
                OnIsNetworkedChanged();
        }

        public bool JoinVector(DanteDeviceDriver device, bool? wasNetworked = null)
        {
            // Requires a linked device. Offering the driver that is already linked returns false
            // and changes nothing.
            if (LinkedDevice.Equals(device))
                return false;
            if (!__deviceLink.ListProcess(device))
                return false;
			
            LinkDevice(device, wasNetworked);

            return true;
        }

        #region Events
		public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

        void OnIsNetworkedChanged()
        {
            IsNetworkedChanged?.Invoke(this, new ConfigurationEventArgs(Uid, LinkedDevice));
        }

        void OnHasBeenBrowsedChanged(object sender, EventArgs e)
        {
			if (sender is DanteDeviceDriver device)
				WasEverNetworked |= device.HasBeenBrowsed;

			OnIsNetworkedChanged();
        }
        #endregion

		public override string ToString()
			=> $"TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{Uid}][{LinkedDevice}]";

		public void Dispose()
		{
			Dispose(true);
		}

		void Dispose(bool disposing)
		{
			if (disposing) {
				IsNetworkedChanged	= null;
			    // Passing false resets WasEverNetworked while the old driver's subscription is
			    // removed.
			    LinkDevice(null, false);
			}
		}
	}
}
