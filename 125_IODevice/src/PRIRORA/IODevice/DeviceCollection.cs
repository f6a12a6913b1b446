/*
 * Keeps a thread-safe map from each device's host index to its driver, guarded by one
 * reader-writer lock, and announces additions and removals through events. Methods that change the
 * map do so inside the write scope but raise AddedDevice, RemovedDevice and CollectionChanged only
 * after leaving it, with CollectionChanged always after the per-device events. CoreAdd and
 * CoreRemove are the only places that change the map's contents. They also attach or detach the
 * collection's handlers on each driver, so the integration, settings and firmware events of
 * members are re-raised with the collection as sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public sealed class DeviceCollection : IEnumerable<DeviceDriverBase>
    {
        /// <summary>
        /// Try consults DeviceIsDetachable before removing; Force removes a device whether or not
        /// it is online or was auto-detected.
        /// </summary>
        public enum RemovalPolicy
        {
            Try = 0,
            Force = 1
        }

        /// <summary>
        /// Outcome of Remove and RemoveAtIndex: NoDevice when nothing matched, ActionInhibited when
        /// the Try policy refused an online auto-detected device, and Success after the removal and
        /// its events.
        /// </summary>
        public enum Result
        {
            NoDevice = 0,

            ActionInhibited = 1,

            Success = 2
        }

        /// <summary>
        /// Keyed by the device's IndexOnHost cast to int. CoreAdd rejects a second device at the
        /// same key and the same driver under a second key, so each index and each driver appears
        /// at most once.
        /// </summary>
        private readonly Dictionary<int, DeviceDriverBase> deviceMap = new Dictionary<int, DeviceDriverBase>();

        private readonly ReaderWriterLockSlim syncObject = new ReaderWriterLockSlim();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("IODevice.DeviceCollection");

        public static SeverityTraceSource Trace => trace;
        
        /// <summary>
        /// Builds a new set while the read scope is open, so later changes to the collection do not
        /// alter the result; the predicate runs inside that scope and sees only drivers of type
        /// TDeviceDriver.
        /// </summary>
        public HashSet<TDeviceDriver> GetDeviceDrivers<TDeviceDriver>(Func<TDeviceDriver, bool> predicate)
            where TDeviceDriver : DeviceDriverBase
        {
            using (syncObject.Read())
                return new HashSet<TDeviceDriver>(deviceMap.Values.OfType<TDeviceDriver>().Where(predicate));
        }

        /// <summary>
        /// A null result means no device occupies the index.
        /// </summary>
        public DeviceDriverBase GetDevice(int index)
        {
            using (syncObject.Read())
                return deviceMap.TryGetValueOrDefault(index);
        }

        /// <summary>
        /// Determines whether a device can be removed from the device collection.
        /// </summary>
        /// <returns>True if the device is offline or was not detected by autodetection.</returns>
        public bool DeviceIsDetachable(DeviceDriverBase device) => !device.IsOnline || !device.WasAutoDetected;

        /// <summary>
        /// With replace set, a device already at the same index is swapped out only when its
        /// Classification differs. If the classifications are equal, the old device stays, CoreAdd
        /// finds the index taken, and Add returns false without raising events.
        /// </summary>
        internal bool Add(DeviceDriverBase device, bool replace = false)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "{0} Add(\"{1}\")", this, device);
            try
            {
                // Captured under the lock so that the old device's removal event and its disposal
                // can happen after the lock is released.
                DeviceDriverBase oldDevice = null;
                using (syncObject.Write())
                {
                    if (replace)
                    {
                        oldDevice = deviceMap.TryGetValueOrDefault((int)device.IndexOnHost);
                        if (oldDevice != null &&
                            !oldDevice.Classification.Equals(device.Classification) &&
                            !CoreRemove(oldDevice))
                            Trace.TraceEvent(TraceEventType.Verbose, 0,
                                "{0} CoreAdd({1}): unable to replace device at {2}", this,
                                device, device.IndexOnHost);
                    }

                    if (!CoreAdd(device))
                    {
                        Trace.TraceEvent(TraceEventType.Warning, 0, "{0} Add(\"{1}\") failed to add to collection", this,
                            device);
                        return false;
                    }
                }

                // Events follow the addition in this order: AddedDevice for the new driver, then
                // RemovedDevice for the replaced one, which is then disposed, and finally
                // CollectionChanged.
                OnAdded(new DeviceEventArgs(device));
                if (oldDevice != null)
                {
                    OnRemoved(new DeviceEventArgs(oldDevice));
                    oldDevice.Dispose();
                }

                OnChanged();
                return true;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "{0} Add(\"{1}\")", this, device);
            }
        }

        public Result Remove(DeviceDriverBase device, RemovalPolicy removalPolicy)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "{0} Remove(\"{1}\")", this, device);
            try
            {
                // The upgradeable read lets other readers continue during the detachability check,
                // while no other upgradeable or write holder can change the map between the check
                // and the removal.
                syncObject.EnterUpgradeableReadLock();
                try
                {
                    // Example: under Try, an online, auto-detected device returns ActionInhibited
                    // and stays in the map; under Force, the same device is removed.
                    if (removalPolicy == RemovalPolicy.Try && !DeviceIsDetachable(device))
                        return Result.ActionInhibited;
                    using (syncObject.Write())
                    {
                        // CoreRemove fails when the driver is not a member, which is reported as
                        // NoDevice.
                        if (!CoreRemove(device))
                            return Result.NoDevice;
                    }
                }
                finally
                {
                    syncObject.ExitUpgradeableReadLock();
                }

                // Reached only after a successful removal, and outside the lock, so event handlers
                // do not run while the collection is locked.
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} Remove(\"{1}\"): removed device", this, device);
                OnRemoved(new DeviceEventArgs(device));
                OnChanged();
                return Result.Success;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "{0} Remove(\"{1}\")", this, device);
            }
        }

        public Result RemoveAtIndex(int index, out DeviceDriverBase device, RemovalPolicy removalPolicy)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "{0} RemoveAtIndex({1})", this, index);
            try
            {
                syncObject.EnterUpgradeableReadLock();
                try
                {
                    // Looking the device up by index first lets the out parameter report which
                    // driver was affected, or null on NoDevice.
                    device = deviceMap.TryGetValueOrDefault(index);
                    if (device == null)
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAtIndex({1}): no device at index", this,
                            index);
                        return Result.NoDevice;
                    }

                    if (removalPolicy == RemovalPolicy.Try && !DeviceIsDetachable(device))
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0,
                            "{0} RemoveAtIndex({1}): removal of \"{2}\" was prohibited", this, index, device);
                        return Result.ActionInhibited;
                    }

                    // The write scope is entered while the upgradeable read is still held, which
                    // ReaderWriterLockSlim permits as an upgrade.
                    using (syncObject.Write()) CoreRemove(device);
                }
                finally
                {
                    syncObject.ExitUpgradeableReadLock();
                }

                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAtIndex({1}): removed \"{2}\"", this, index,
                    device);
                OnRemoved(new DeviceEventArgs(device));
                OnChanged();
                return Result.Success;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "{0} RemoveAtIndex({1})", this, index);
            }
        }

        /// <summary>
        /// Removes every device under Force, or only those DeviceIsDetachable accepts under Try,
        /// and returns the drivers it selected; an empty array means none qualified.
        /// </summary>
        internal DeviceDriverBase[] RemoveAll(RemovalPolicy removalPolicy)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "{0} RemoveAll({1})", this, removalPolicy);
            try
            {
                DeviceDriverBase[] devices;
                using (syncObject.Write())
                {
                    // The count before removal; comparing it afterwards shows whether any entry
                    // actually left the map, and if none did, no events are raised.
                    var count = deviceMap.Count;
                    devices = removalPolicy == RemovalPolicy.Force
                        ? deviceMap.Values.ToArray()
                        : deviceMap.Values.Where(DeviceIsDetachable).ToArray();
                    if (devices.Length == 0) return devices;
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): Attempting to remove {2} devices",
                        this, removalPolicy, count);
                    foreach (var device in devices)
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): removing \"{2}\"", this,
                            removalPolicy, device);
                        CoreRemove(device);
                    }

                    if (deviceMap.Count == count)
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): no devices removed", this,
                            removalPolicy);
                        return devices;
                    }
                }

                // Raises one RemovedDevice per selected driver, then a single CollectionChanged
                // for the whole batch, all after the write scope has closed.
                foreach (var device in devices) OnRemoved(new DeviceEventArgs(device));

                OnChanged();
                return devices;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "{0} RemoveAll({1})", this, removalPolicy);
            }
        }

        /// <summary>
        /// Must be called with the write scope held. Checks the index first and then the driver
        /// itself, so a driver already stored under another key is also refused; for example, a
        /// driver stored at 3 that now reports IndexOnHost 5 fails the second check.
        /// </summary>
        private bool CoreAdd(DeviceDriverBase device)
        {
            if (deviceMap.ContainsKey((int)device.IndexOnHost))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} CoreAdd({1}): already has a device at {2}", this, device,
                    device.IndexOnHost);
                return false;
            }

            if (deviceMap.ContainsValue(device))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "{0} CoreAdd({1}): already in collection", this, device);
                return false;
            }

            deviceMap.Add((int)device.IndexOnHost, device);
            // Subscribing here ties event forwarding to membership; CoreRemove unsubscribes the
            // same three handlers.
            device.IntegratedIntoEnvironment += OnIntegratedDevice;
            device.SettingsChanged += OnSettingsChanged;
            device.FirmwareVersionsChanged += OnFirmwareVersionsChanged;
            return true;
        }

        private bool CoreRemove(DeviceDriverBase device)
        {
            // Membership is checked by value because the index key alone may map to a different
            // driver; removing by key without this check could evict another device that shares
            // the index.
            if (!deviceMap.ContainsValue(device))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} CoreRemove({1}): device not in collection", this,
                    device);
                return false;
            }

            // The key is recomputed from IndexOnHost, so if that value no longer matches the
            // stored key, the removal fails and is reported as an error.
            if (!deviceMap.Remove((int)device.IndexOnHost))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "{0} CoreRemove({1}): failed to remove device at {2}", this,
                    device, device.IndexOnHost);
                return false;
            }

            // Detaching stops a removed driver's events from being re-raised by the collection.
            device.IntegratedIntoEnvironment -= OnIntegratedDevice;
            device.SettingsChanged -= OnSettingsChanged;
            device.FirmwareVersionsChanged -= OnFirmwareVersionsChanged;
            return true;
        }

        /// <summary>
        /// Event invoked when a device is added to the collection.
        /// </summary>
        public event EventHandler<DeviceEventArgs> AddedDevice;

        private void OnAdded(DeviceEventArgs e)
        {
            AddedDevice?.Invoke(this, e);
        }

        /// <summary>
        /// Event invoked when a device is removed from the collection.
        /// </summary>
        public event EventHandler<DeviceEventArgs> RemovedDevice;

        private void OnRemoved(DeviceEventArgs e)
        {
            RemovedDevice?.Invoke(this, e);
        }

        /// <summary>
        /// Event invoked when the collection changes (<see cref="AddedDevice"/> or <see cref="RemovedDevice"/> is
        /// invoked first), with <see cref="EventArgs.Empty"/>.
        /// </summary>
        public event EventHandler CollectionChanged;

        private void OnChanged()
        {
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Re-raised from each member's IntegratedIntoEnvironment with the original event arguments
        /// but with the collection as sender.
        /// </summary>
        public event EventHandler<DeviceEventArgs> HostedDeviceIntegrated;

        private void OnIntegratedDevice(object sender, DeviceEventArgs e)
        {
            HostedDeviceIntegrated?.Invoke(this, e);
        }

        /// <summary>
        /// Event invoked when the settings of any device in the collection are changed.
        /// </summary>
        public event EventHandler<SettingsEventArgs> SettingsChanged;

        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            SettingsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Event invoked when any device in the collection has its firmware versions changed.
        /// </summary>
        public event EventHandler<DeviceEventArgs> FirmwareVersionsChanged;

        /// <summary>
        /// The version list argument is not passed on. Subscribers receive only the sending driver,
        /// which is null when the sender is not a DeviceDriverBase.
        /// </summary>
        private void OnFirmwareVersionsChanged(object sender, VersionListValueEventArgs firmwareVersions)
        {
            FirmwareVersionsChanged?.Invoke(this, new DeviceEventArgs(sender as DeviceDriverBase));
        }

        /// <summary>
        /// Copies the values into a list under the read scope, so callers can enumerate, and even
        /// add or remove devices, without holding the lock or hitting a modified-collection
        /// exception.
        /// </summary>
        public IEnumerator<DeviceDriverBase> GetEnumerator()
        {
            using (syncObject.Read())
                return deviceMap.Values.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
