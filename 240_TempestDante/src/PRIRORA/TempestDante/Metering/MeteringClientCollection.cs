using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante.Metering
{
    /// <summary>
    /// Helper class to maintain and query a collection of <see cref="MeteringClient"/> instances.
    /// </summary>
    internal class MeteringClientCollection
    {
        private readonly Object syncRoot = new Object();
        /// <summary>
        /// Each device maps to an array that is replaced, never mutated, so an array handed out by
        /// GetClients or GetAllClients stays unchanged after later adds and removes.
        /// </summary>
        private readonly Dictionary<SolteRen.DeviceId, MeteringClient[]> clientsByDevice = new Dictionary<SolteRen.DeviceId, MeteringClient[]>();


        /// <content>
        /// Provides method to add a new client to the collection.
        /// </content>
        /// <param name="client"></param>
        /// <param name="firstClient"></param>
        /// <returns>True if the client passed the checks and was added. False if it fails a check (such as not a unique client).</returns>
        public Boolean Add(MeteringClient client, out Boolean firstClient)
        {
            firstClient = false;
            var deviceId = client.DeviceId;
            // Checked before taking the lock so a client without a device is rejected with an
            // exception rather than a false return.
            if (deviceId == null)
            {
                throw new ArgumentException("Client specifies a null device.", "client");
            }

            lock (syncRoot)
            {
                // Duplicates are found by reference across every device, so the same client
                // instance cannot watch two devices at once.
                if (ContainsClient(client))
                {
                    return false;
                }

                MeteringClient[] clients;
                if (clientsByDevice.TryGetValue(deviceId, out clients))
                {
                    // A new array is built instead of appending in place, keeping arrays already
                    // returned to callers unchanged.
                    var clientList = clients.ToList();
                    clientList.Add(client);
                    clientsByDevice[deviceId] = clientList.ToArray();
                }
                else
                {
                    clientsByDevice[deviceId] = new[] { client };
                    // Set only when the device had no entry, so the caller can subscribe to the
                    // device once for its first watcher.
                    firstClient = true;
                }
            }

            return true;
        }


        /// <summary>
        /// Returns false when the client is in no device's array; lastClient is true only when its
        /// removal emptied and dropped the device entry.
        /// </summary>
        public Boolean Remove(MeteringClient client, out Boolean lastClient)
        {
            lastClient = false;

            KeyValuePair<SolteRen.DeviceId, MeteringClient[]> entry;
            SolteRen.DeviceId deviceId;

            lock (syncRoot)
            {
                // FirstOrDefault yields a default pair with a null key when nothing matches, which
                // the null check below treats as not found.
                entry = clientsByDevice.FirstOrDefault(pair => pair.Value.Contains(client));
                deviceId = entry.Key;

                if (deviceId == null)
                {
                    return false;
                }

                // A device entry is removed rather than left with an empty array, so an entry
                // always holds at least one client.
                if (entry.Value.Length == 1)
                {
                    clientsByDevice.Remove(deviceId);
                    lastClient = true;
                }
                else
                {
                    var clientList = entry.Value.ToList();
                    clientList.Remove(client);
                    clientsByDevice[deviceId] = clientList.ToArray();
                }
            }

            return true;
        }


        public MeteringClient[] RemoveAllClients()
        {
            lock (syncRoot)
            {
                // Distinct is defensive; Add already prevents the same instance appearing under
                // two devices.
                var clients = clientsByDevice.SelectMany(pair => pair.Value).Distinct().ToArray();
                clientsByDevice.Clear();
                return clients;
            }
        }


        /// <summary>
        /// Removes and returns the clients of a device, or null if there are none.
        /// </summary>
        internal MeteringClient[] RemoveClients(SolteRen.DeviceId deviceId)
        {
            lock (syncRoot)
            {
                MeteringClient[] clients;
                if (!clientsByDevice.TryGetValue(deviceId, out clients))
                {
                    return null;
                }

                clientsByDevice.Remove(deviceId);
                return clients;
            }
        }


        /// <summary>
        /// Returns the clients of a device, or null if there are none.
        /// </summary>
        internal MeteringClient[] GetClients(SolteRen.DeviceId deviceId)
        {
            lock (syncRoot)
            {
                MeteringClient[] clients;
                if (clientsByDevice.TryGetValue(deviceId, out clients))
                {
                    return clients;
                }
            }

            return null;
        }


        /// <summary>
        /// Returns all clients, or null if there are none.
        /// </summary>
        internal MeteringClient[] GetAllClients()
        {
            lock (syncRoot)
            {
                // Returns null rather than an empty array when no device has clients, so callers
                // must check for null.
                var clients = clientsByDevice.SelectMany(pair => pair.Value).ToArray();
                if (clients.Length != 0)
                {
                    return clients;
                }
            }

            return null;
        }


        /// <summary>
        /// Private method to determine if a matching client exists.
        /// </summary>
        private Boolean ContainsClient(MeteringClient client)
        {
            // Called only while syncRoot is held by Add.
            return clientsByDevice.Values.SelectMany(clients => clients).Any(existing => ReferenceEquals(existing, client));
        }


        /// <summary>
        /// Clears all the contents of the collection.
        /// </summary>
        public void Clear()
        {
            Clear(true);
            // The class declares no finalizer, so this call has no effect on cleanup.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Optionally clears all the contents of the collection.
        /// </summary>
        /// <param name="clear"></param>
        private void Clear(Boolean clear)
        {
            if (!clear)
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
