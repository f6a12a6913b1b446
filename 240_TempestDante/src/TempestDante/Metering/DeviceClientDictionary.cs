using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    /// <summary>
    /// Maintains the associations between Dante devices and the metering clients that use them.
    /// </summary>
    internal class DeviceClientDictionary
    {
        /// <summary>
        /// All reads and writes of the dictionary take this lock, so arrays handed out are never
        /// mutated afterwards; writers replace them with new arrays instead.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Dictionary<DeviceId, MeteringClient[]> deviceClients = new Dictionary<DeviceId, MeteringClient[]>();

        #region Write methods.

        /// <summary>
        /// Returns false when this exact client instance is already registered under any device;
        /// deviceAdded is true only when this call created the device's entry.
        /// </summary>
        public bool Add(MeteringClient client, out bool deviceAdded)
        {
            deviceAdded = false;

            DeviceId deviceId = client.DeviceId;
            // Checked before locking so a client without a device never creates a null key, which
            // the dictionary would reject.
            if (deviceId == null)
            {
                throw new ArgumentException("Client specifies a null device.", "client");
            }

            lock (this.syncRoot)
            {
                // If already present, there's nothing more to do.
                if (ContainsClient(client))
                {
                    return false;
                }

                // If there are already clients for this device, update the client array in the dictionary.
                MeteringClient[] existingClients;
                if (this.deviceClients.TryGetValue(deviceId, out existingClients))
                {
                    // A new array is built rather than editing the stored one, so callers holding
                    // a previous array from GetClients keep a stable snapshot.
                    List<MeteringClient> clientsList = existingClients.ToList();
                    clientsList.Add(client);

                    this.deviceClients[deviceId] = clientsList.ToArray();
                }
                else // Otherwise, add a new entry in the dictionary.
                {
                    this.deviceClients[deviceId] = new[] { client };
                    deviceAdded = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the specified client from its dictionary entry.
        /// </summary>
        /// <param name="client">The client to remove from the dictionary.</param>
        /// <param name="deviceRemoved">On return, specifies whether the specified device was removed from the dictionary.</param>
        /// <returns>Whether <i>client</i> was removed from the dictionary.</returns>
        public bool Remove(MeteringClient client, out bool deviceRemoved)
        {
            deviceRemoved = false;

            lock (this.syncRoot)
            {
                // Lookup uses the client's current membership, not client.DeviceId, so removal
                // still works if the client now reports a different device.
                KeyValuePair<DeviceId, MeteringClient[]> deviceClientEntry = this.deviceClients.FirstOrDefault(entry => entry.Value.Contains(client));
                DeviceId deviceId = deviceClientEntry.Key;
                // A default KeyValuePair has a null key, which means no entry holds this client.
                if (deviceId == null)
                {
                    return false;
                }

                int clientCount = deviceClientEntry.Value.Length;

                // If there's only 1 client in the client array, remove the entire device entry from the dictionary.
                if (clientCount == 1)
                {
                    // A device never remains with an empty client array; its entry is dropped with
                    // its last client.
                    this.deviceClients.Remove(deviceId);
                    deviceRemoved = true;
                }
                else
                {
                    // Otherwise, recreate the client array without the client that's going away and update the dictionary.
                    List<MeteringClient> clients = deviceClientEntry.Value.ToList();
                    clients.Remove(client);

                    this.deviceClients[deviceId] = clients.ToArray();
                }
            }

            return true;
        }

        /// <summary>
        /// Removes all entries from the dictionary.
        /// </summary>
        /// <returns>Returns all the clients that were in the dictionary.</returns>
        public MeteringClient[] Clear()
        {
            MeteringClient[] clients;

            lock (syncRoot)
            {
                // Distinct guards against a client listed twice; Add's reference check normally
                // prevents that.
                clients = deviceClients.SelectMany(entry => entry.Value).Distinct().ToArray();
                deviceClients.Clear();
            }

            return clients;
        }

        #endregion

        #region Read methods.

        /// <summary>
        /// Returns null when the device is unknown, otherwise the removed array of its clients.
        /// </summary>
        internal MeteringClient[] RemoveDevice(DeviceId deviceId)
        {
            MeteringClient[] clientsPerDevice;

            lock (this.syncRoot)
            {
                if (!deviceClients.TryGetValue(deviceId, out clientsPerDevice))
                {
                    return null;
                }

                deviceClients.Remove(deviceId);
            }

            return clientsPerDevice;
        }

        internal MeteringClient[] GetClients(DeviceId deviceId)
        {
            MeteringClient[] clientsPerDevice;

            lock (this.syncRoot)
            {
                if (deviceClients.TryGetValue(deviceId, out clientsPerDevice))
                {
                    return clientsPerDevice;
                }
            }

            return null;
        }

        internal MeteringClient[] GetAllClients()
        {
            MeteringClient[] clients;

            lock (syncRoot)
            {
                clients = deviceClients.SelectMany(entry => entry.Value).ToArray();
                // An empty dictionary yields null rather than an empty array, so callers must
                // check for null.
                if (clients.Length > 0)
                {
                    return clients;
                }
            }

            return null;
        }

        #endregion

        private bool ContainsClient(MeteringClient client)
        {
            // Check if the client already exists.
            return
                deviceClients.Values.SelectMany(clients => clients).Any(existing => ReferenceEquals(existing, client));
        }

        #region IDisposable implementation.

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            lock (syncRoot)
            {
                deviceClients.Clear();
            }
        }

        #endregion
    }
}
