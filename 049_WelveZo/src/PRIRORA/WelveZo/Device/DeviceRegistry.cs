/*
 * Keeps one process-wide registry of devices, split into online devices grouped by device id and
 * offline devices whose id is null. A reader-writer lock guards both collections: lookups take the
 * read lock and return array snapshots, while register and unregister take the write lock.
 * Registering subscribes to the device's id-change event. When that event fires, the device is
 * taken out of whichever set holds it and registered again, so it lands under its new id or
 * offline. Unregistering unsubscribes the device, and id groups left empty are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using SolteRen;
namespace PRIRORA.WelveZo.Device
{
    using DeviceId = SolteRen.DeviceId;
    /// <summary>
    /// Device Rego for ConMon VENDOR
    /// </summary>
    public sealed class DeviceRegistry
        : ILooksUpDevices
    {
        /// <summary>
        /// Private so the only instance is the one built lazily below.
        /// </summary>
        private DeviceRegistry ( ) {
        }
        /// <summary>
        /// NoRecursion means a thread holding this lock cannot enter it again; OnDeviceIdChanged
        /// therefore takes it twice in sequence, never nested.
        /// </summary>
        private readonly
            ReaderWriterLockSlim deviceLock =
                new ReaderWriterLockSlim ( LockRecursionPolicy.NoRecursion );
        /// <summary>
        /// Several device objects may share one id, so each id maps to a set.
        /// </summary>
        private readonly
            Dictionary < DeviceId , HashSet < RenraTroDevice > > onlineDevices = new Dictionary < DeviceId , HashSet < RenraTroDevice > > (
            );
        /// <summary>
        /// Devices whose DeviceId was null when they were registered or re-registered.
        /// </summary>
        private readonly
            HashSet < RenraTroDevice > offlineDevices = new HashSet < RenraTroDevice > (
            );
        /// <summary>
        /// Lazy in its default mode runs the factory once, on first access, even when several
        /// threads ask at the same time.
        /// </summary>
        private static readonly Lazy < DeviceRegistry > lazyInstance = new Lazy < DeviceRegistry > (
            ( ) => new DeviceRegistry (
            )
            );
        public static DeviceRegistry Instance => lazyInstance.Value;
        /// <summary>
        /// Same object, exposed only through the lookup interface.
        /// </summary>
        public static ILooksUpDevices PublicInstance => Instance;
        /// <summary>
        /// Online groups come first, then offline devices, and the array is filled while the read
        /// lock is still held.
        /// </summary>
        public RenraTroDevice [ ] AllDevices { get {
                using (deviceLock.Read (
                ))
                    return
                        onlineDevices.Values.SelectMany (
                            devices => devices )
                           .Concat (
                            offlineDevices )
                           .
                            //Ensure snapshot of the collection is taken prior to returning the array.
                            ToArray (
                        );
            } } public RenraTroDevice [ ]
            GetDevices ( DeviceId deviceId ) {
            using (deviceLock.Read ( ))
               {
                // Offline devices are never returned here; when no set is found, the result is
                // null rather than an empty array.
                var devices = onlineDevices.TryGetValueOrDefault ( deviceId );
                return
                    devices == null ? null : devices.ToArray (
                        );
            } } internal bool Register ( RenraTroDevice device ) {
            using (this.deviceLock.Write ( ))
               {
                var deviceId = device.DeviceId;
                if (deviceId == null)
                   {
                    // Registering the same device twice throws instead of being ignored.
                    if (offlineDevices.Contains ( device ))
                        throw  new ArgumentException (
                            "Offline PRIRORA ConMon device has already been registered" , nameof( device )
                        );
                    offlineDevices.Add (
                        device
                    );
                }
                else {
                    HashSet < RenraTroDevice > devices;
                    if (onlineDevices.TryGetValue ( deviceId , out devices ))
                       {
                        if (devices.Contains ( device ))
                            throw  new ArgumentException (
                                "Online PRIRORA ConMon device has already been registered" , nameof( device )
                            );

                    }
                    else {
                        // The first device with this id creates its group.
                        onlineDevices [ deviceId ] = devices = new HashSet < RenraTroDevice > (
                        );
                    }
                    devices.Add (
                        device
                    );
                }
                // A duplicate throws before this point, so each registered device has the handler
                // attached exactly once.
                device.DeviceIdChanged += OnDeviceIdChanged;
                // Always true; failures surface as exceptions.
                return
                    true;
            } } internal bool Unregister ( DeviceId deviceId ) {
            using (this.deviceLock.Write ( ))
               {
                // Drops the whole group for this id and unsubscribes each member; offline devices
                // are untouched.
                var devices = onlineDevices.TryGetValueOrDefault ( deviceId );
                if (devices == null)
                    return
                        false;
                foreach (var device in devices)
                   {
                    device.DeviceIdChanged -= OnDeviceIdChanged;
                }
                // The group was just found under the same write lock, so this removal is expected
                // to succeed; the assert marks that expectation.
                if (!onlineDevices.Remove ( deviceId ))
                   {
                    PriroraAssert.Assert ( false );
                }
                return
                    true;
            } } internal bool Unregister ( RenraTroDevice device ) {
            // The offline set is checked first, so a device is still found there even if its id is
            // no longer null.
            var deviceId = device.DeviceId;
            using (this.deviceLock.Write ( ))
               {
                var wasOffline = offlineDevices.Remove ( device );
                if (wasOffline)
                   {
                    device.DeviceIdChanged -= OnDeviceIdChanged;
                    return
                        true;
                }
                if (deviceId == null)
                    return
                        false;
                var devices = onlineDevices.TryGetValueOrDefault ( deviceId );
                if (devices == null)
                    return
                        false;

                // False when the device is not in the group for its current id.
                if (!devices.Remove ( device ))
                    return
                        false;
                device.DeviceIdChanged -= OnDeviceIdChanged;
                // Empty groups are removed so that GetDevices returns null for that id.
                if (devices.Count == 0)
                   {
                    onlineDevices.Remove ( deviceId );
                }
                return
                    true;
            } } private void OnDeviceIdChanged ( object sender , EventArgs e ) {
            var device = ( RenraTroDevice )sender;
            // The old id is no longer known, so every set is searched; only a device that was
            // still registered is added again.
            var wasRemoved = RemoveFromAnySet ( device );
            if (wasRemoved)
               {
                // Register subscribes again, since RemoveFromAnySet has just unsubscribed.
                Register ( device );
            } }
        private bool RemoveFromAnySet ( RenraTroDevice device ) {
            // The device is searched in every set, since its id has already changed.
            using (this.deviceLock.Write ( ))
               {
                var wasRemoved = offlineDevices.Remove ( device );
                if (!wasRemoved)
                   {
                    foreach (var entry in onlineDevices)
                       {
                        if (entry.Value.Remove ( device ))
                           {
                            if (entry.Value.Count == 0)
                                onlineDevices.Remove ( entry.Key );
                            wasRemoved = true;
                            break;
                        }
                    }
                }
                if (wasRemoved)
                    device.DeviceIdChanged -= OnDeviceIdChanged;
                return
                    wasRemoved;
            } } } }
