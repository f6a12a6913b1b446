using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante.Metering;
using SolteRen;

namespace TempestDante.Metering
{
    /// <summary>
    /// A class that encapsulates a simple <see cref="Dictionary{TKey, TValue}"/> instance that maps devices
    /// to arrays of metering instances. Note that any methods that expose functionality outside (e.g, threading management)
    /// must not be directly available to the rest of the code.
    /// </summary>
    internal class MeteringClientCollection
    {
        /// <summary>
        /// Single lock guarding every read and write of clientsByDevice, so callers never need
        /// their own locking.
        /// </summary>
        private readonly Object syncRoot = new Object();
        /// <summary>
        /// Each device's array is replaced, never changed in place, so an array already returned by
        /// GetClients or RemoveDevice is not altered by later adds or removes.
        /// </summary>
        private readonly Dictionary<DeviceId, MeteringClient[]> clientsByDevice = new Dictionary<DeviceId, MeteringClient[]>();

        public MeteringClientCollection()
        {

        }

        /// <summary>
        /// Attempts to add the specified metering device to the collection, with the option to be notified if this device was not 
        /// already in the collection.
        /// </summary>
        /// <param name="client">The metering device to attempt to add to the collection.</param>
        /// <param name="wasMissing">True if the device was not already in the collection.</param>
        /// <returns>True if the client was added to the collection, false if it was already present.</returns>
        public bool TryAdd(MeteringClient client, out bool wasMissing)
        {
            wasMissing = false;

            // The device is read before taking the lock; a client with no device is rejected here
            // and never enters the map.
            DeviceId device = client.DeviceId;
            if (device == null)
            {
                throw new ArgumentException("Client specifies a null device.", "client");
            }

            lock (syncRoot)
            {
                // The search covers every device, so a client already held under any device is
                // refused, not only one under its own device.
                if (ContainsClient(client))
                {
                    return false;
                }

                if (clientsByDevice.TryGetValue(device, out MeteringClient[] clients))
                {
                    // A new, longer array is built so that arrays handed out earlier stay
                    // unchanged.
                    List<MeteringClient> list = clients.ToList();
                    list.Add(client);
                    clientsByDevice[device] = list.ToArray();
                }
                else
                {
                    clientsByDevice[device] = new MeteringClient[] { client };
                    // wasMissing is set only when this client is the first for its device, which
                    // tells the caller to set up per-device work.
                    wasMissing = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Attempts to remove the specified metering device from the collection, with the option to be notified if the specified 
        /// device was not in the collection (and if the device was removed).
        /// </summary>
        /// <param name="client">The metering device to attempt to remove from the collection.</param>
        /// <param name="deviceRemoved">True if the device no longer had any clients and was removed.</param>
        /// <returns>True if the client was removed from the collection, false if it wasn't present.</returns>
        public bool TryRemove(MeteringClient client, out bool deviceRemoved)
        {
            deviceRemoved = false;

            lock (syncRoot)
            {
                // When no array holds the client, FirstOrDefault gives the default pair, whose key
                // is null, which the next check catches.
                var entry = clientsByDevice.FirstOrDefault(pair => pair.Value.Contains(client));
                DeviceId device = entry.Key;
                if (device == null)
                {
                    return false;
                }

                // Removing the last client drops the whole entry, so the map never holds a device
                // with an empty array.
                if (entry.Value.Length == 1)
                {
                    clientsByDevice.Remove(device);
                    deviceRemoved = true;
                }
                else
                {
                    // List.Remove drops only the first match, which is enough because TryAdd
                    // refuses duplicates.
                    List<MeteringClient> remaining = entry.Value.ToList();
                    remaining.Remove(client);
                    clientsByDevice[device] = remaining.ToArray();
                }
            }

            return true;
        }

        /// <summary>
        /// Obtains all of the metering devices that exist and clears the collection. This method should basically never 
        /// be used (unless exiting the application).
        /// </summary>
        /// <returns>All of the metering devices that existed prior to clearing (may be empty).</returns>
        public MeteringClient[] RemoveAll()
        {
            lock (syncRoot)
            {
                // Distinct guards against the same instance appearing under more than one device.
                MeteringClient[] clients = clientsByDevice.SelectMany(pair => pair.Value).Distinct().ToArray();
                clientsByDevice.Clear();
                return clients;
            }
        }

        /// <summary>
        /// Removes and returns all of the services associated with a specific device. If the device does not exist in the 
        /// collection, null is returned. It is important that users of the class are careful to clean up the resources of 
        /// the returned clients, since subscriptions are not removed in this operation.
        /// </summary>
        /// <param name="device">The device to remove and get all of the clients for.</param>
        /// <returns>All of the clients bound to the specified device, or null if the device did not exist.</returns>
        internal MeteringClient[] RemoveDevice(DeviceId device)
        {
            lock (syncRoot)
            {
                if (!clientsByDevice.TryGetValue(device, out MeteringClient[] clients))
                {
                    return null;
                }

                // Only the mapping goes; the caller must release the returned clients'
                // subscriptions.
                clientsByDevice.Remove(device);
                return clients;
            }
        }

        /// <summary>
        /// Attempts to get all of the clients for the given device. If the device does not exist in the collection,
        /// null is returned.
        /// </summary>
        /// <param name="device">The device to search for.</param>
        /// <returns>All of the clients bound to the provided device, or null if the device did not exist.</returns>
        internal MeteringClient[] GetClients(DeviceId device)
        {
            lock (syncRoot)
            {
                if (clientsByDevice.TryGetValue(device, out MeteringClient[] clients))
                {
                    return clients;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all of the clients that are stored in this instance. If there are no clients stored, null is returned.
        /// </summary>
        /// <returns>All of the clients that are in the collection or null if none exist.</returns>
        internal MeteringClient[] GetAllClients()
        {
            lock (syncRoot)
            {
                MeteringClient[] clients = clientsByDevice.SelectMany(pair => pair.Value).ToArray();
                // An empty collection gives null, not an empty array, so callers must check for
                // null.
                return clients.Length == 0 ? null : clients;
            }
        }

        /// <summary>
        /// Determines whether an equivalent instance of the given client already 
        /// exists within this instance.
        /// </summary>
        /// <param name="client">The client to search for an equivalent to.</param>
        private bool ContainsClient(MeteringClient client)
        {
            return clientsByDevice.Values.SelectMany(clients => clients).Any(existing => existing == client);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Nothing is released on the finalizer path, since the dictionary is managed memory.
            if (!disposing)
            {
                return;
            }

            lock (syncRoot)
            {
                clientsByDevice.Clear();
            }
        }
    }
}
