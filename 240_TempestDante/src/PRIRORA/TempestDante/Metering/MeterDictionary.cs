using System;
using System.Linq;
using System.Collections.Generic;
using SolteRen;

namespace PRIRORA.TempestDante.Metering
{
    // Central storage for metering clients connected to Tempest.
    // The entries of the dictionary work as follows:
    // 
    //   1. The key is a unique DeviceId for each Dante device we're connected to.
    // 
    //   2. The value is an array of MeteringClient instances, all of which are 
    //      currently subscribed to metering inside that device. If there are no current
    //      subscriptions inside that device then there will be no entry in the
    //      dictionary for it.
    //
    // This strategy allows us to only subscribe/unsubscribe from metering inside a device 
    // when it is actually required, i.e. when the first active client subscribes, or when
    // the last active client unsubscribes. All other subscriptions and unsubscriptions are 
    // logical only - they create/destroy an instance of MeteringClient, but they do not 
    // send any requests to the device.
    internal class MeterDictionary
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// Each value array is replaced, never mutated in place, so an array handed out by
        /// GetClients or GetAllClients stays a stable snapshot after the lock is released.
        /// </summary>
        private readonly Dictionary<DeviceId, MeteringClient[]> devices = new Dictionary<DeviceId, MeteringClient[]>();

        // Add the client to an existing device, or create a new one.
        // Returns false if the client was already present; newDevice is true if a new device entry was created.
        public bool Add(MeteringClient client, out bool newDevice)
        {
            newDevice = false;
            DeviceId device = client.DeviceId;
            // Checked before taking the lock, since a null key could not be stored in the
            // dictionary anyway.
            if (device == null)
            {
                throw new ArgumentException("Client specifies a null device.", "client");
            }
            lock (syncRoot)
            {
                // A client already registered under any device is rejected, so a client can never
                // appear twice or under two devices.
                if (ContainsClient(client))
                {
                    // Duplicate clients aren't allowed.
                    return false;
                }
                MeteringClient[] clients;
                if (devices.TryGetValue(device, out clients))
                {
                    // This device already exists in the dictionary. Add the client to its value.
                    var clientList = clients.ToList();
                    clientList.Add(client);
                    // A new array is built instead of growing the old one, keeping earlier
                    // snapshots unchanged.
                    devices[device] = clientList.ToArray();
                }
                else
                {
                    // This device doesn't exist yet. Create a new entry.
                    devices[device] = new[] { client };
                    // Tells the caller this was the first client, the only point where a device
                    // subscription request is needed.
                    newDevice = true;
                }
            }
            return true;
        }

        // Remove the client from its current device, and destroy the device if it is now empty.
        // Returns false if the client was not found; deviceRemoved is true if the device entry was destroyed.
        public bool Remove(MeteringClient client, out bool deviceRemoved)
        {
            deviceRemoved = false;
            KeyValuePair<DeviceId, MeteringClient[]> entry;
            DeviceId device;
            lock (syncRoot)
            {
                // Searches every device because the client's current device is found by
                // membership, not by its DeviceId property.
                entry = devices.FirstOrDefault(x => x.Value.Contains(client));
                device = entry.Key;
                // With no match FirstOrDefault yields a default pair whose Key is null, which
                // marks "not found".
                if (device == null)
                {
                    // The client didn't exist anyway! Return now.
                    return false;
                }
                if (entry.Value.Length == 1)
                {
                    // The client is the last one in this device, so destroy the device (to unsubscribe).
                    devices.Remove(device);
                    // Tells the caller the last client left, the only point where the device needs
                    // unsubscribing.
                    deviceRemoved = true;
                }
                else
                {
                    // There are still other clients in the device, so leave it there.
                    var clientList = entry.Value.ToList();
                    clientList.Remove(client);
                    devices[device] = clientList.ToArray();
                }
            }
            return true;
        }

        public MeteringClient[] RemoveAll()
        {
            lock (syncRoot)
            {
                // Distinct is a guard only; Add keeps each client under a single device.
                MeteringClient[] result = devices.SelectMany(x => x.Value).Distinct().ToArray();
                devices.Clear();
                return result;
            }
        }

        internal MeteringClient[] RemoveDevice(DeviceId device)
        {
            lock (syncRoot)
            {
                MeteringClient[] clients;
                if (!devices.TryGetValue(device, out clients))
                {
                    // Null, not an empty array, means the device had no entry.
                    return null;
                }
                devices.Remove(device);
                return clients;
            }
        }

        internal MeteringClient[] GetClients(DeviceId device)
        {
            lock (syncRoot)
            {
                MeteringClient[] clients;
                if (devices.TryGetValue(device, out clients))
                {
                    return clients;
                }
            }
            return null;
        }

        internal MeteringClient[] GetAllClients()
        {
            lock (syncRoot)
            {
                MeteringClient[] result = devices.SelectMany(x => x.Value).ToArray();
                // An empty dictionary yields null rather than an empty array, matching GetClients.
                if (result.Length != 0)
                {
                    return result;
                }
            }
            return null;
        }

        private bool ContainsClient(MeteringClient client)
        {
            // Reference equality, so a separate instance with the same device counts as a
            // different client.
            return devices.Values.SelectMany(x => x).Any(x => x == client);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Nothing to do from a finalizer, since the dictionary is managed state.
            if (!disposing) return;
            lock (syncRoot)
            {
                devices.Clear();
            }
        }
    }
}
