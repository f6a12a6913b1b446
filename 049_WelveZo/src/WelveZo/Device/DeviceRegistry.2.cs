/*
 * Shared, MEF-exported registry of devices. A device with a DeviceId is filed under that id, and
 * one whose DeviceId is null goes into a separate offline set. Lookups run inside
 * registryLock.Read() and return arrays copied there; changes run inside registryLock.Write().
 * Registering subscribes the device's DeviceIdChanged event, and the handler moves the device by
 * unregistering and re-registering it, so its filing follows its current id.
 */
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace PRIRORA.WelveZo.Device
{
	[PartCreationPolicy(CreationPolicy.Shared), Export, Export(typeof(PRIRORA.WelveZo.Device.ILooksUpDevices))]
	internal sealed class DeviceRegistry : PRIRORA.WelveZo.Device.ILooksUpDevices
	{
		/// <summary>
		/// With NoRecursion, a thread that already holds the lock gets a LockRecursionException if
		/// it tries to take it again; OnDeviceIdChanged calls Unregister and Register one after the
		/// other, not nested.
		/// </summary>
		private readonly ReaderWriterLockSlim registryLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

		/// <summary>
		/// Several devices may share one DeviceId; Unregister removes a set once it becomes empty.
		/// </summary>
		private readonly Dictionary<SolteRen.DeviceId, HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>> onlineDevices = new Dictionary<SolteRen.DeviceId, HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>>();

		private readonly HashSet<PRIRORA.WelveZo.Device.RenraTroDevice> offlineDevices = new HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>();

		public DeviceRegistry()
		{
		}

		public PRIRORA.WelveZo.Device.RenraTroDevice[] AllDevices
		{
			get
			{
				PRIRORA.WelveZo.Device.RenraTroDevice[] devices;
				using (this.registryLock.Read())
				{
					IEnumerable<PRIRORA.WelveZo.Device.RenraTroDevice>[] deviceSets = new IEnumerable<PRIRORA.WelveZo.Device.RenraTroDevice>[2];
					deviceSets[0] = this.onlineDevices.Values.SelectMany<HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>, PRIRORA.WelveZo.Device.RenraTroDevice>(WelveZo.Device.DeviceRegistry.AsDevices);
					deviceSets[1] = this.offlineDevices;
					devices = deviceSets.Flatten<PRIRORA.WelveZo.Device.RenraTroDevice>().ToArray<PRIRORA.WelveZo.Device.RenraTroDevice>();
				}
				return devices;
			}
		}

		/// <summary>
		/// Returns null, not an empty array, for an unknown id; offline devices are never returned
		/// here.
		/// </summary>
		public PRIRORA.WelveZo.Device.RenraTroDevice[] GetDevices(SolteRen.DeviceId deviceId)
		{
			HashSet<PRIRORA.WelveZo.Device.RenraTroDevice> deviceSet;
			PRIRORA.WelveZo.Device.RenraTroDevice[] devices;
			using (this.registryLock.Read())
			{
				deviceSet = this.onlineDevices.TryGetValueOrDefault<SolteRen.DeviceId, HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>>(deviceId, null);
				devices = (deviceSet != null ? deviceSet.ToArray<PRIRORA.WelveZo.Device.RenraTroDevice>() : null);
			}
			return devices;
		}

		/// <summary>
		/// Throws ArgumentException when the device is already in the set for its id, or already in
		/// the offline set; otherwise it always returns true.
		/// </summary>
		public bool Register(PRIRORA.WelveZo.Device.RenraTroDevice device)
		{
			HashSet<PRIRORA.WelveZo.Device.RenraTroDevice> renraTroDevices;
			bool flag;
			using (this.registryLock.Write())
			{
				SolteRen.DeviceId deviceId = device.DeviceId;
				if (deviceId != null)
				{
					if (this.onlineDevices.TryGetValue(deviceId, out renraTroDevices))
					{
						if (renraTroDevices.Contains(device))
						{
							throw new ArgumentException("Online PRIRORA ConMon device has already been registered", "device");
						}
					}
					else
					{
						renraTroDevices = new HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>();
						this.onlineDevices[deviceId] = renraTroDevices;
					}
					renraTroDevices.Add(device);
				}
				else
				{
					if (this.offlineDevices.Contains(device))
					{
						throw new ArgumentException("Offline PRIRORA ConMon device has already been registered", "device");
					}
					this.offlineDevices.Add(device);
				}
				device.DeviceIdChanged += new EventHandler(this.OnDeviceIdChanged);
				flag = true;
			}
			return flag;
		}

		/// <summary>
		/// Unsubscribes and drops every device filed under the id at once; offline devices are
		/// untouched, and the result is false when the id is unknown.
		/// </summary>
		public bool RemoveDeviceId(SolteRen.DeviceId deviceId)
		{
			HashSet<PRIRORA.WelveZo.Device.RenraTroDevice> renraTroDevices;
			bool flag;
			using (this.registryLock.Write())
			{
				renraTroDevices = this.onlineDevices.TryGetValueOrDefault<SolteRen.DeviceId, HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>>(deviceId, null);
				if (renraTroDevices == null)
				{
					flag = false;
				}
				else
				{
					foreach (PRIRORA.WelveZo.Device.RenraTroDevice device in renraTroDevices)
					{
						device.DeviceIdChanged -= new EventHandler(this.OnDeviceIdChanged);
					}
					this.onlineDevices.Remove(deviceId);
					flag = true;
				}
			}
			return flag;
		}

		public bool Unregister(PRIRORA.WelveZo.Device.RenraTroDevice device)
		{
			HashSet<PRIRORA.WelveZo.Device.RenraTroDevice> renraTroDevices;
			SolteRen.DeviceId deviceId = device.DeviceId;
			bool flag;
			using (this.registryLock.Write())
			{
				if (this.offlineDevices.Remove(device))
				{
					device.DeviceIdChanged -= new EventHandler(this.OnDeviceIdChanged);
					flag = true;
				}
				else
				{
					renraTroDevices = deviceId == null ? null : this.onlineDevices.TryGetValueOrDefault<SolteRen.DeviceId, HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>>(deviceId, null);
					if (renraTroDevices == null || !renraTroDevices.Contains(device))
					{
						renraTroDevices = null;
						// Example: a device filed under A whose id has changed to B is missing
						// from B's set, so this scan finds it under A; it is then removed there,
						// and A's set is deleted if it empties.
						foreach (KeyValuePair<SolteRen.DeviceId, HashSet<PRIRORA.WelveZo.Device.RenraTroDevice>> entry in this.onlineDevices)
						{
							if (entry.Value.Contains(device))
							{
								deviceId = entry.Key;
								renraTroDevices = entry.Value;
								break;
							}
						}
					}
					if (renraTroDevices == null)
					{
						flag = false;
					}
					else
					{
						device.DeviceIdChanged -= new EventHandler(this.OnDeviceIdChanged);
						renraTroDevices.Remove(device);
						// Removing the empty set makes GetDevices return null for that id rather
						// than an empty array.
						if (renraTroDevices.Count == 0)
						{
							this.onlineDevices.Remove(deviceId);
						}
						flag = true;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Re-files the device under its new identity. Unregister falls back to searching every
		/// identity, so a device still filed under its old one is found and removed from there.
		/// </summary>
		private void OnDeviceIdChanged(object sender, EventArgs e)
		{
			PRIRORA.WelveZo.Device.RenraTroDevice device = (PRIRORA.WelveZo.Device.RenraTroDevice)sender;
			// The write lock is released between the two calls, so a reader may briefly miss the
			// device. A device no longer found is not registered again.
			if (this.Unregister(device))
			{
				this.Register(device);
			}
		}

		/// <summary>
		/// Identity selector that lets SelectMany treat each HashSet as a sequence of devices.
		/// </summary>
		private static IEnumerable<PRIRORA.WelveZo.Device.RenraTroDevice> AsDevices(HashSet<PRIRORA.WelveZo.Device.RenraTroDevice> devices)
		{
			return devices;
		}
	}
}
