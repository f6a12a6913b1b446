/*
 * Provides one shared registry of ConMonDevice objects. Devices whose DeviceId is null go in an
 * offline set, and the rest are grouped in per-id sets, since several devices may share an id.
 * Queries take the read side of a reader-writer lock and changes take the write side. Each
 * successful registration hooks DeviceIdChanged; when it fires, the device is deregistered and
 * registered again, which moves it into the group matching its new id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.ConMon
{
    public sealed class DeviceRegistry
    {
        private static TraceSource TraceSource = new SeverityTraceSource("DeviceRegistry");

        /// <summary>
        /// Lazy in its default mode builds the single instance once, on the first read of Instance,
        /// even when threads race.
        /// </summary>
        private static readonly Lazy<DeviceRegistry> instance = new Lazy<DeviceRegistry>(() => new DeviceRegistry());
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// A group is removed as soon as DeregisterDevice empties it, so a present key always maps
        /// to at least one device.
        /// </summary>
        private readonly Dictionary<DeviceId, HashSet<ConMonDevice>> onlineDevices = new Dictionary<DeviceId, HashSet<ConMonDevice>>();
        private readonly HashSet<ConMonDevice> offlineDevices = new HashSet<ConMonDevice>();

        private DeviceRegistry()
        {
        }

        public static DeviceRegistry Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Flattens every online group and then the offline set into one array, so all devices
        /// appear in a single snapshot.
        /// </summary>
        public ConMonDevice[] AllDevices
        {
            get
            {
                using (rwLock.Read())
                {
                    return Enumerables.Flatten(onlineDevices.Values.SelectMany(set => set), offlineDevices)
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Looks only at online devices, since offline ones have no id. Returns null rather than an
        /// empty array for an unknown id.
        /// </summary>
        public ConMonDevice[] GetDevices(DeviceId deviceId)
        {
            using (rwLock.Read())
            {
                var devices = onlineDevices.TryGetValueOrDefault(deviceId);
                return devices != null ? devices.ToArray() : null;
            }
        }

        /// <summary>
        /// Chooses the bucket from the device's current DeviceId. It returns false, without hooking
        /// the event again, when the device is already in that bucket, so a successful call adds
        /// exactly one handler.
        /// </summary>
        public bool RegisterDevice(ConMonDevice device)
        {
            PriroraAssert.Assert(device != null);

            using (rwLock.Write())
            {
                var deviceId = device.DeviceId;
                if (deviceId == null)
                {
                    if (offlineDevices.Contains(device))
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Offline ConMon device has already been registered");
                        return false;
                    }
                    offlineDevices.Add(device);
                }
                else
                {
                    HashSet<ConMonDevice> onlineDevicesSet;
                    if (onlineDevices.TryGetValue(deviceId, out onlineDevicesSet))
                    {
                        if (onlineDevicesSet.Contains(device))
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Online ConMon device has already been registered");
                            return false;
                        }
                    }
                    else
                    {
                        // The first device seen with a given id creates that id's group.
                        onlineDevices[deviceId] = onlineDevicesSet = new HashSet<ConMonDevice>();
                    }
                    onlineDevicesSet.Add(device);
                }

                device.DeviceIdChanged += OnDeviceIdChanged;
                return true;
            }
        }

        /// <summary>
        /// Unhooks every device in the id's group and drops the whole group at once. It returns
        /// false when no group exists, and offline devices are never touched.
        /// </summary>
        public bool DeregisterAllOnlineDevicesWithId(DeviceId deviceId)
        {
            PriroraAssert.Assert(deviceId != null);

            using (rwLock.Write())
            {
                var list = onlineDevices.TryGetValueOrDefault(deviceId);
                if (list == null)
                {
                    return false;
                }

                foreach (var item in list)
                {
                    item.DeviceIdChanged -= OnDeviceIdChanged;
                }

                if (!onlineDevices.Remove(deviceId))
                {
                    PriroraAssert.Fail("Unable to remove devices from collection.");
                }

                return true;
            }
        }

        /// <summary>
        /// DeviceId is read before taking the lock. The offline set is tried first, then the group
        /// for the current id, then a scan of every group. It returns false only if the device is
        /// found nowhere.
        /// </summary>
        public bool DeregisterDevice(ConMonDevice device)
        {
            PriroraAssert.Assert(device != null);

            var deviceId = device.DeviceId;

            using (rwLock.Write())
            {
                if (offlineDevices.Remove(device))
                {
                    device.DeviceIdChanged -= OnDeviceIdChanged;
                    return true;
                }

                var list = deviceId != null ? onlineDevices.TryGetValueOrDefault(deviceId) : null;
                if (list == null || !list.Contains(device))
                {
                    // The id may have changed since registration, so find the group that holds the device.
                    var entry = onlineDevices.FirstOrDefault(pair => pair.Value.Contains(device));
                    if (entry.Value == null)
                    {
                        return false;
                    }
                    deviceId = entry.Key;
                    list = entry.Value;
                }

                device.DeviceIdChanged -= OnDeviceIdChanged;

                list.Remove(device);
                // Removing the empty group keeps GetDevices returning null for an id with no
                // devices left.
                if (list.Count == 0)
                {
                    onlineDevices.Remove(deviceId);
                }
                return true;
            }
        }

        /// <summary>
        /// Only a device that was registered is registered again, so an event from an unregistered
        /// device changes nothing. Deregistering unhooks the handler and registering hooks it
        /// again, so the count stays at one. The two steps take the write lock separately, so
        /// another thread can briefly see the device absent.
        /// </summary>
        private void OnDeviceIdChanged(object sender, EventArgs args)
        {
            var device = (ConMonDevice)sender;
            if (DeregisterDevice(device))
            {
                RegisterDevice(device);
            }
        }
    }
}
