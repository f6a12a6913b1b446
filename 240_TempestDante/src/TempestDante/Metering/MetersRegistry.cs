using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering {

    using DeviceIdMeteringClientsMap = Dictionary<DeviceId, MeteringClient[]>;

    internal class MetersRegistry 
    {
        private readonly object syncRoot = new object();
        private readonly DeviceIdMeteringClientsMap clientsByDevice = new DeviceIdMeteringClientsMap();
        public bool Add(MeteringClient client, out bool deviceAdded)
        {
            deviceAdded = false;
            DeviceId deviceId = client.DeviceId;
            if (deviceId == null)
            {
                throw new ArgumentException("Client specifies a null device.", "client");
            }

            lock (syncRoot)
            {
                // return FALSE, if this client has already been added.
                if ( Contains(client) )   return false;

                // Does this device already have a client?
                if ( clientsByDevice.TryGetValue(deviceId, out var existing) )
                {
                    // YEP, store in immutable array
                    List<MeteringClient> clients = existing.ToList();
                    clients.Add(client);
                    clientsByDevice[deviceId] = clients.ToArray();
                }
                else
                {
                    // NOPE, store in immutable array
                    clientsByDevice[deviceId] = new MeteringClient[]{client};
                    // deviceAdded is true only when this client is the first one for its device.
                    deviceAdded = true;
                }
            }

            // return TRUE, if this client was added.
            return true;
        }

        public bool Remove(MeteringClient client, out bool deviceRemoved)
        {
            deviceRemoved = false;

            lock (syncRoot)
            {
                // find the device holding this client
                KeyValuePair<DeviceId, MeteringClient[]> entry = clientsByDevice.FirstOrDefault(
                    pair => pair.Value.Contains(client) );

                // If no device holds the client, FirstOrDefault yields a default pair whose key is
                // null. That case reports false.
                DeviceId deviceId = entry.Key;
                if (deviceId == null) return false;

                // Removing the last client drops the device entry entirely and sets deviceRemoved.
                if ( entry.Value.Length == 1 ) 
                { //  Unique.
                    clientsByDevice.Remove(deviceId);
                    deviceRemoved = true;
                }
                else
                {   // there were multiple clients to sort through, strip the client from the list
                    // and replace with updated list.

                    List<MeteringClient> clients = entry.Value.ToList();
                    clients.Remove(client);
                    clientsByDevice[deviceId] = clients.ToArray();
                }
            }
            return true;
        }

        public MeteringClient[] RemoveAll()
        {
            lock (syncRoot)
            {
                // enumerate all pair values, grouping all the client values together in an extract
                MeteringClient[] empties = clientsByDevice.SelectMany(pair => pair.Value).Distinct().ToArray();
                clientsByDevice.Clear();
                return empties;
            }
        }
        internal MeteringClient[] RemoveDevice(DeviceId deviceId)
        {
            lock (syncRoot)
            {
                MeteringClient[] clients;
                // An unknown device returns null, not an empty array.
                if (!this.clientsByDevice.TryGetValue(deviceId, out clients))
                    return null;

                this.clientsByDevice.Remove(deviceId);
                return clients;
            }
        }

        internal MeteringClient[] GetClients(DeviceId deviceId)
        {
            lock (syncRoot)
            {
                MeteringClient[] clients;
                if (this.clientsByDevice.TryGetValue(deviceId, out clients))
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
                // enumerate all pair values, grouping all the client values together in an extract
                var allClients = clientsByDevice.SelectMany(pair => pair.Value).ToArray();
                // An empty registry returns null, not an empty array, so callers must check for
                // null.
                if ( allClients.Length > 0 ) return allClients;
            }
            return null;
        }
        // See if a client instance belongs in our collection.
        private bool Contains(MeteringClient client)
        {
            Func<MeteringClient, bool> predicate = other => ReferenceEquals(other, client);
            return clientsByDevice.Values.SelectMany(clients => clients).Any(predicate);
        }
        #region Resource management
        /// <summary>
        ///     Closes this instance and clears all registered clients.
        /// </summary>
        public void Close() { Close( disposing: true ); GC.SuppressFinalize(this); }

        private void Close( bool disposing ) {
             // Only the explicit Close() path clears the map. A finalizer call with disposing
             // false does nothing.
             if ( !disposing ) return;

            lock (syncRoot)
            {
                clientsByDevice.Clear();
            }
           
        }
        #endregion 
    } // MetersRegistry

} // TempestDante.Metering
