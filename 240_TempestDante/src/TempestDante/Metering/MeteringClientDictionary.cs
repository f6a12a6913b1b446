/*
 * Files metering clients under their device behind one lock and tells callers when a device gains
 * its first client or loses its last one. Each device maps to an array that is replaced, never
 * edited, so arrays returned by GetClients, RemoveDevice or GetAll are not changed by later calls.
 * Finding a client scans every device.
 */
using SolteRen;
using PRIRORA.TempestDante.Metering;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace TempestDante.Metering
{
    internal class MeteringClientDictionary
    {
        private readonly object sync = new object();

        private readonly Dictionary<DeviceId, MeteringClient[]> clientsByDevice =
            new Dictionary<DeviceId, MeteringClient[]>();

        /// <summary>
        /// Fails without change if the client is already filed under any device; isFirstForDevice
        /// is true only when this call created the device's entry.
        /// </summary>
        public bool TryAdd(MeteringClient client, out bool isFirstForDevice)
        {
            isFirstForDevice = false;

            var deviceId = client.DeviceId;
            if (deviceId == null)
                throw new ArgumentException("Client specifies a null device.", nameof(client));

            lock (sync)
            {
                if (Contains(client))
                    return false;

                if (clientsByDevice.TryGetValue(deviceId, out var clients))
                {
                    // A new array replaces the old one, so arrays already handed out stay as they
                    // were.
                    var next = clients.ToList();
                    next.Add(client);
                    clientsByDevice[deviceId] = next.ToArray();
                }
                else
                {
                    clientsByDevice[deviceId] = new[] { client };
                    isFirstForDevice = true;
                }
            }
            return true;
        }

        public bool TryRemove(MeteringClient client, out bool wasLastForDevice)
        {
            wasLastForDevice = false;
            lock (sync)
            {
                // Scans all devices for the client; when none holds it, entry is the default pair
                // and its key fails the null check below.
                var entry = clientsByDevice.FirstOrDefault(pair => pair.Value.Contains(client));
                var deviceId = entry.Key;
                if (deviceId == null)
                    return false;

                // One element left means this client is the last, so the device entry is dropped
                // rather than left with an empty array.
                if (entry.Value.Length == 1)
                {
                    clientsByDevice.Remove(deviceId);
                    wasLastForDevice = true;
                }
                else
                {
                    var remaining = entry.Value.ToList();
                    remaining.Remove(client);
                    clientsByDevice[deviceId] = remaining.ToArray();
                }

            }
            return true;
        }

        public MeteringClient[] RemoveAll()
        {
            lock (sync)
            {
                // Distinct returns each client once; collecting and clearing under the same lock
                // means no add lands in between.
                var clients = clientsByDevice
                    .SelectMany(pair => pair.Value)
                    .Distinct()
                    .ToArray();
                clientsByDevice.Clear();
                return clients;
            }
        }

        internal MeteringClient[] RemoveDevice(DeviceId deviceId)
        {
            lock (sync)
            {
                // Returns null, not an empty array, when the device has no entry.
                if (!clientsByDevice.TryGetValue(deviceId, out var clients))
                    return null;
                clientsByDevice.Remove(deviceId);
                return clients;
            }
        }

        internal MeteringClient[] GetClients(DeviceId deviceId)
        {
            lock (sync)
            {
                return clientsByDevice.TryGetValue(deviceId, out var clients) ? clients : null;
            }
        }

        internal MeteringClient[] GetAll()
        {
            lock (sync)
            {
                var clients = clientsByDevice
                    .SelectMany(pair => pair.Value)
                    .ToArray();

                // An empty map gives null rather than an empty array; unlike RemoveAll, repeats
                // are not filtered.
                return clients.Length == 0 ? null : clients;
            }
        }

        private bool Contains(MeteringClient client)
        {
            return clientsByDevice.Values
                .SelectMany(clients => clients)
                .Any(existing => existing == client);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing) return;

            lock (sync)
            {
                clientsByDevice.Clear();
            }
        }
    }
}
