/*
 * Keeps a thread-safe registry of devices, grouped by DeviceId when they have one and held in a
 * separate set when the id is null. A reader-writer lock guards both collections: lookups take the
 * read lock and return copied arrays, and changes take the write lock. Registering subscribes to
 * the device's DeviceIdChanged event, whose handler unregisters and re-registers the device so it
 * moves to the group for its new id.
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
    /// The Shared creation policy gives one instance per container, exported both as itself and as
    /// ILooksUpDevices.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILooksUpDevices))]
    sealed class DeviceRegistry : ILooksUpDevices
    {
        /// <summary>
        /// NoRecursion means a thread holding the lock cannot take it again, so locked sections do
        /// not call each other.
        /// </summary>
        private readonly ReaderWriterLockSlim @lock = new ReaderWriterLockSlim (LockRecursionPolicy.NoRecursion);
        private readonly Dictionary<DeviceId,HashSet<RenraTroDevice>> online = new Dictionary<DeviceId, HashSet<RenraTroDevice>>();
        private readonly HashSet<RenraTroDevice> offline = new HashSet<RenraTroDevice> ();

        public DeviceRegistry ()
        {
        }
        public RenraTroDevice[] AllDevices
        {
            get { using ( @lock.Read ( ) ) return Enumerables.Flatten ( new IEnumerable<RenraTroDevice>[] { online.Values.SelectMany ( l => l ), offline } ).ToArray ( ); }
        }

        public RenraTroDevice[] GetDevices ( DeviceId deviceId )
        {
            using (@lock.Read())
            {
                var devices = online.TryGetValueOrDefault ( deviceId, null );
                // Returns null, not an empty array, when no online device has this id.
                return devices?.ToArray ( );
            }
        }

        /// <summary>
        /// Throws ArgumentException when the device is already in its group; otherwise subscribes
        /// to its id changes and returns true.
        /// </summary>
        public bool Register (RenraTroDevice device)
        {
            using ( @lock.Write ( ) )
            {
                var id = device.DeviceId;
                if ( id == null )
                {
                    if ( offline.Contains ( device ) )
                        throw new ArgumentException ( "Offline PRIRORA ConMon device has already been registered", "device" );
                    offline.Add ( device );
                }
                else
                {
                    HashSet<RenraTroDevice> devices;
                    if ( online.TryGetValue ( id, out devices ) )
                    {
                        if ( devices.Contains ( device ) )
                            throw new ArgumentException ( "Online PRIRORA ConMon device has already been registered", "device" );
                    }
                    else
                        online [ id ] = devices = new HashSet<RenraTroDevice> ();
                    devices.Add ( device );
                }
                device.DeviceIdChanged += DeviceChanged;
                return true;
            }
        }
        /// <summary>
        /// Removes every online device with this id and unsubscribes from each, returning false if
        /// the id has no group; offline devices are untouched.
        /// </summary>
        public bool UnregisterAll (DeviceId deviceId)
        {
            using ( @lock.Write ( ) )
            {
                var devices = online.TryGetValueOrDefault ( deviceId, null );
                if ( devices == null )
                    return false;
                foreach ( var device in devices )
                    device.DeviceIdChanged -= DeviceChanged;
                if ( !online.Remove ( deviceId ) )
                    PriroraAssert.Assert ( false );
                return true;
            }
        }

        public bool Unregister ( RenraTroDevice device )
        {
            // The id is read before taking the lock. If the device is not stored under it, the
            // online sets are searched for the device.
            DeviceId id = device.DeviceId;
            using (@lock.Write())
            {
                if (offline.Remove(device))
                {
                    device.DeviceIdChanged -= DeviceChanged;
                    return true;
                }
                HashSet<RenraTroDevice> devices;
                // Falls back to searching all groups when the id read earlier no longer matches
                // where the device is stored, for example after its id changed from A to B while
                // it still sits under A.
                if (id == null || !online.TryGetValue(id, out devices) || !devices.Contains(device))
                {
                    var entry = online.FirstOrDefault(p => p.Value.Contains(device));
                    if (entry.Value == null)
                        return false;
                    id = entry.Key;
                    devices = entry.Value;
                }

                device.DeviceIdChanged -= DeviceChanged;
                devices.Remove ( device );
                // Empty groups are dropped so GetDevices returns null for that id.
                if ( devices.Count == 0)
                    online.Remove ( id );
                return true;
            }
        }
        /// <summary>
        /// Re-registers only when the device was found; Unregister and Register take the write lock
        /// one after the other, not nested.
        /// </summary>
        private void DeviceChanged(object sender, EventArgs e)
        {
            var device = (RenraTroDevice) sender;
            if (Unregister(device))
                Register(device);
        }
    }
}
