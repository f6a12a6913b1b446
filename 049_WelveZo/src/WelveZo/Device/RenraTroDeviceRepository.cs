using SolteRen;
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Provides thread safe registration and lookup of PRIRORA ConMon devices, indexed on their device IDs.
	/// </summary>
	[Export(typeof(ILooksUpDevices))]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class RenraTroDeviceRepository : ILooksUpDevices
	{
		/// <summary>
		/// NoRecursion means a thread holding this lock must not re-enter it; OnDeviceIdChanged
		/// calls RemoveDevice and RegisterDevice one after the other, each taking the write lock
		/// separately.
		/// </summary>
		private readonly ReaderWriterLockSlim devicesLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private readonly Dictionary<DeviceId, HashSet<RenraTroDevice>> devicesById = new Dictionary<DeviceId, HashSet<RenraTroDevice>>();
		/// <summary>
		/// Devices with no device ID are held apart from the indexed ones so they can still be
		/// listed and removed.
		/// </summary>
		private readonly HashSet<RenraTroDevice> offlineDevices = new HashSet<RenraTroDevice>();
        public RenraTroDeviceRepository() { }

		#region IRenraTroDeviceRepository implementation

		/// <summary>
		/// Gets all registered PRIRORA ConMon devices, including those which have not identified themselves.
		/// </summary>
		public RenraTroDevice[] AllDevices
		{
			get
			{
				using (devicesLock.Read())
					return devicesById.Values.SelectMany(devices => devices).Concat(offlineDevices).ToArray();
			}
		}

		/// <summary>
		/// Gets the registered PRIRORA ConMon devices with a specific device ID, or <c>null</c> if there are none.
		/// </summary>
		/// <param name="deviceId">The device ID of which to search.</param>
		public RenraTroDevice[] GetDevices(DeviceId deviceId)
		{
			using (devicesLock.Read())
			{
				var devices = devicesById.TryGetValueOrDefault(deviceId, (HashSet<RenraTroDevice>)null);
				// Returns a copy, so callers can iterate without the lock; an unknown ID yields
				// null rather than an empty array.
				return devices != null ? devices.ToArray() : null;
			}
		}

		#endregion

		/// <summary>
		/// Registers a new ConMon device with this repository.
		/// </summary>
		public bool RegisterDevice(RenraTroDevice device)
		{
			using (devicesLock.Write())
			{
				var deviceId = device.DeviceId;

				// If device failed to identify itself:
				if (deviceId == null)
				{
					if (offlineDevices.Contains(device))
						throw new ArgumentException("Offline PRIRORA ConMon device has already been registered", "device");
					offlineDevices.Add(device);
				}
				// If device identified itself:
				else
				{
					HashSet<RenraTroDevice> devices;
					if (devicesById.TryGetValue(deviceId, out devices))
					{
						if (devices.Contains(device))
							throw new ArgumentException("Online PRIRORA ConMon device has already been registered", "device");
					}
					else
						devicesById[deviceId] = (devices = new HashSet<RenraTroDevice>());
					devices.Add(device);
				}

				// Subscribed only after the device has been stored, so an ID change always finds
				// it registered.
				device.DeviceIdChanged += OnDeviceIdChanged;

				return true;
			}
		}
        
		/// <summary>
		/// Removes all devices with the given device ID from this repository.
		/// </summary>
		public bool RemoveDevices(DeviceId deviceId)
		{
			using (devicesLock.Write())
			{
				var devices = devicesById.TryGetValueOrDefault(deviceId, (HashSet<RenraTroDevice>)null);
				if (devices == null) return false;

				foreach (var device in devices)
					device.DeviceIdChanged -= OnDeviceIdChanged;

				// Unsubscribing first means devices dropped here are no longer re-indexed when
				// their ID changes.
				devicesById.Remove(deviceId);

				return true;
			}
		}

		/// <summary>
		/// Removes a device from this repository.
		/// </summary>
		public bool RemoveDevice(RenraTroDevice device)
		{
			// The ID is read before taking the lock, so it is the value used to find the device's
			// bucket.
			var deviceId = device.DeviceId;

			using (devicesLock.Write())
			{
				// If device is offline:
				if (offlineDevices.Remove(device))
				{
					device.DeviceIdChanged -= OnDeviceIdChanged;
					return true;
				}

				// If device identified itself:
				var devices = deviceId != null ? devicesById.TryGetValueOrDefault(deviceId, (HashSet<RenraTroDevice>)null) : null;
				if (devices == null || !devices.Contains(device))
				{
					// The ID may have changed since registration, so the bucket holding the device is found.
					var entry = devicesById.FirstOrDefault(pair => pair.Value.Contains(device));
					if (entry.Value == null) return false;
					deviceId = entry.Key;
					devices = entry.Value;
				}
				device.DeviceIdChanged -= OnDeviceIdChanged;
				devices.Remove(device);
				// Empty buckets are dropped so GetDevices returns null for an ID with no devices
				// left.
				if (devices.Count == 0) devicesById.Remove(deviceId);

				return true;
			}
		}

		private void OnDeviceIdChanged(object sender, System.EventArgs e)
		{
			var device = (RenraTroDevice)sender;
			// Re-registers only if removal succeeded, placing the device under its new ID or in
			// the offline set.
			if (RemoveDevice(device)) RegisterDevice(device);
		}
	}
}
