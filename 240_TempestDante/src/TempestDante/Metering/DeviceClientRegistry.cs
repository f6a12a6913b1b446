/*
 * Keeps metering clients grouped by device under one lock, holding each device's clients in an
 * array that is replaced on every change rather than edited, so an array already returned by
 * GetClients or RemoveDevice is not altered by later adds or removes. AddClient refuses a client
 * already registered under any device and reports whether it created the device entry.
 * RemoveClient reports whether it emptied that entry. RemoveAll and Dispose clear everything.
 */
using SolteRen;
using PRIRORA.TempestDante.Metering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TempestDante.Metering
{
    class DeviceClientRegistry
    {
        readonly object syncRoot = new object();
        readonly Dictionary<DeviceId, MeteringClient[]> clientsByDevice = new Dictionary<DeviceId, MeteringClient[]>();

        public DeviceClientRegistry() { }
        public bool AddClient(MeteringClient client, out bool firstForDevice)
        {
            firstForDevice = false;
            // The check runs before taking the lock, so a client with no device never touches the
            // map.
            if(client.DeviceId is null)
                throw new ArgumentException("Client specifies a null device.", nameof(client));

            var deviceId = client.DeviceId;

            lock(syncRoot)
            {
                // A repeat registration returns false and leaves firstForDevice false.
                if(Contains(client)) return false;

                if(clientsByDevice.TryGetValue(deviceId, out var existing))
                {
                    // The list is copied into a new array instead of growing the stored one, which
                    // keeps earlier snapshots unchanged.
                    var list = existing.ToList();
                    list.Add(client);
                    clientsByDevice[deviceId] = list.ToArray();
                }    
                else
                {
                    clientsByDevice[deviceId] = new MeteringClient[] { client };
                    firstForDevice = true;
                }
            }
            return true;
        }

        public bool RemoveClient(MeteringClient client, out bool lastForDevice)
        {
            lastForDevice = false;
            KeyValuePair<DeviceId, MeteringClient[]> deviceRemoved;
            lock(syncRoot)
            {
                // This is a linear scan over every device's array. It stops at the first device
                // whose array holds the client.
                deviceRemoved = clientsByDevice.FirstOrDefault(pair => pair.Value.Contains(client));
                // When nothing matches, FirstOrDefault yields the default pair, whose Key is null.
                if(deviceRemoved.Key is null) return false;

                // A one-element array means this client is the device's last, so the whole entry
                // goes.
                if(deviceRemoved.Value.Length == 1)
                {
                    clientsByDevice.Remove(deviceRemoved.Key);
                    lastForDevice = true;
                }
                else
                {
                    var existing = deviceRemoved.Value.ToList();
                    existing.Remove(client);
                    clientsByDevice[deviceRemoved.Key] = existing.ToArray();
                }
            }
            return true;
        }

        public MeteringClient[] RemoveAll()
        {
            lock(syncRoot)
            {
                // Distinct makes a client appear once in the result even if it sits under several
                // devices.
                var clients = clientsByDevice.SelectMany(pair => pair.Value).Distinct().ToArray();
                clientsByDevice.Clear();
                return clients;
            }
        }

        internal MeteringClient[] RemoveDevice(DeviceId deviceId)
        {
            lock(syncRoot)
            {
                // An unknown device gives null rather than an empty array.
                if(!clientsByDevice.TryGetValue(deviceId, out var clients)) return null;
                clientsByDevice.Remove(deviceId);
                return clients;
            }
        }

        internal MeteringClient[] GetClients(DeviceId deviceId)
        {
            lock(syncRoot)
            {
                if(clientsByDevice.TryGetValue(deviceId, out var clients)) return clients;
            }

            return null;
        }

        internal MeteringClient[] GetAllClients()
        {
            lock(syncRoot)
            {
                var clients = clientsByDevice.SelectMany(pair => pair.Value).ToArray();
                // An empty registry yields null here, not a zero-length array.
                if(clients.Length != 0) return clients;
            }

            return null;
        }

        /// <summary>
        /// This compares by reference and reads the map unlocked, so callers must already hold
        /// syncRoot.
        /// </summary>
        bool Contains(MeteringClient client) => clientsByDevice.Values
                       .SelectMany(clients => clients)
                       .Any(other => ReferenceEquals(other, client));
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        void Dispose(bool disposing) 
        {
            // When disposing is false nothing is released.
            if(!disposing) return;
            lock(syncRoot)
                clientsByDevice.Clear();
        }
    }
}
