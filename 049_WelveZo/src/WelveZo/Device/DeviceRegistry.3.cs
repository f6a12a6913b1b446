/*
 * Keeps every known device, filing those with an id in a set per id, so several devices may share
 * one id, and those without an id in a separate offline set. One lock guards both collections for
 * every read and write. Registering subscribes to the device's DeviceIdChanged event, and the
 * handler re-files the device by unregistering and registering it again, so a device moves between
 * offline and online, or between ids, as its id changes. Online sets left empty are removed, so a
 * lookup by id returns null rather than an empty array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using SolteRen;
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// MEF creates one shared instance and exports it both as DeviceRegistry and as
    /// ILooksUpDevices, so every importer sees the same devices.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILooksUpDevices))]
    internal sealed class DeviceRegistry : ILooksUpDevices
    {
        #region Instance Fields

        private readonly ReaderWriterLockSlim devicesLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        private readonly
        Dictionary<DeviceId, HashSet<RenraTroDevice>> onlineDevices = new Dictionary
            <DeviceId, HashSet<RenraTroDevice>>();

        private readonly HashSet<RenraTroDevice> offlineDevices = new HashSet<RenraTroDevice>();

        /// <summary>
        /// A device this registry no longer holds is not registered again. Unregister detaches the
        /// handler and Register attaches it, so the device keeps exactly one subscription.
        /// </summary>
        private void OnDeviceIdChanged(object sender, EventArgs e)
        {
            var device = (RenraTroDevice) sender;
            if (Unregister(device))
            {
                Register(device);
            }
        }

        #endregion

        #region Properties

        public RenraTroDevice[] AllDevices
        {
            get
            {
                using (RegistryTableStubLoader.ConnectWindow(devicesLock))
                {
                    // ToArray runs inside the using block so the lazily enumerated sets are read
                    // while the lock is held.
                    return
                        FileTypeStubLoader.ConnectWindow(new[]
                        {
                            this.onlineDevices.Values.SelectMany(devices => devices),
                            this.offlineDevices
                        }).ToArray();
                }
            }
        }

        #endregion

        #region Public Methods

        public RenraTroDevice[] GetDevices(DeviceId deviceId)
        {
            using (RegistryTableStubLoader.ConnectWindow(devicesLock))
            {
                HashSet<RenraTroDevice> devicesWithId = AssemblyResolverStubLoader.ConnectWindow(this.onlineDevices, deviceId, null);
                // Returns null, not an empty array, when no set exists for the id.
                return devicesWithId?.ToArray();
            }
        }

        public bool Register(RenraTroDevice device)
        {
            using (RegistryTableStubLoader.TestStream(this.devicesLock))
            {
                DeviceId deviceId = device.DeviceId;

                // A null id files the device as offline. Registering the same device twice in one
                // place throws ArgumentException, and a successful call always returns true.
                if (deviceId == null)
                {
                    if (this.offlineDevices.Contains(device))
                        throw new ArgumentException("Offline PRIRORA ConMon device has already been registered", "device");
                    this.offlineDevices.Add(device);
                }
                else
                {
                    HashSet<RenraTroDevice> devicesWithId;
                    if (this.onlineDevices.TryGetValue(deviceId, out devicesWithId))
                    {
                        if (devicesWithId.Contains(device))
                            throw new ArgumentException("Online PRIRORA ConMon device has already been registered",
                                                        "device");
                    }
                    else
                    {
                        // The first device for an id creates that id's set.
                        this.onlineDevices[deviceId] = devicesWithId = new HashSet<RenraTroDevice>();
                    }
                    devicesWithId.Add(device);
                }
                // The handler is attached only after filing succeeds, so a rejected duplicate
                // gains no extra handler.
                device.DeviceIdChanged += OnDeviceIdChanged;
                return true;
            }
        }

        public bool UnregisterAll(DeviceId deviceId)
        {
            // Removes the whole set for the id and detaches each device's handler. Offline devices
            // are untouched, and an unknown id returns false.
            using (RegistryTableStubLoader.TestStream(this.devicesLock))
            {
                HashSet<RenraTroDevice> devicesWithId =
                    AssemblyResolverStubLoader.ConnectWindow(this.onlineDevices, deviceId, null);
                if (devicesWithId == null)
                    return false;
                foreach (RenraTroDevice device in devicesWithId)
                {
                    device.DeviceIdChanged -= OnDeviceIdChanged;
                }
                this.onlineDevices.Remove(deviceId);
                return true;
            }
        }

        /// <summary>
        /// The device is looked up under its current id first; if it is not filed there, as after
        /// an id change, the online sets are searched for the id it was filed under.
        /// </summary>
        public bool Unregister(RenraTroDevice device)
        {
            DeviceId deviceId = device.DeviceId;
            using (RegistryTableStubLoader.TestStream(this.devicesLock))
            {
                // Offline membership is checked first, so a device filed as offline is found there
                // even if its id has since become non-null.
                if (this.offlineDevices.Remove(device))
                {
                    device.DeviceIdChanged -= OnDeviceIdChanged;
                    return true;
                }
                // A device whose id changed may still be filed under its previous id.
                HashSet<RenraTroDevice> devicesWithId = deviceId == null ? null :
                    AssemblyResolverStubLoader.ConnectWindow(this.onlineDevices, deviceId, null);
                if (devicesWithId == null || !devicesWithId.Contains(device))
                {
                    // FirstOrDefault yields a default pair with a null key when no set holds the
                    // device, which ends the search with false.
                    deviceId = this.onlineDevices.FirstOrDefault(pair => pair.Value.Contains(device)).Key;
                    if (deviceId == null)
                        return false;
                    devicesWithId = this.onlineDevices[deviceId];
                }
                device.DeviceIdChanged -= OnDeviceIdChanged;
                devicesWithId.Remove(device);
                // Removing an emptied set keeps the rule that every online set holds at least one
                // device.
                if (devicesWithId.Count == 0)
                {
                    this.onlineDevices.Remove(deviceId);
                }
                return true;
            }
        }

        #endregion
    }
}
