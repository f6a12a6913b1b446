using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    /// <summary>
    /// Keeps track of all the <see cref="MeteringClient"/> objects
    /// and what devices they're listening to.
    /// </summary>
    internal class DeviceClientMap
    {
        /// <summary>
        /// Protects shared state.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// The Device|Client mapping.
        /// </summary>
        private readonly Dictionary<DeviceId, MeteringClient[]> deviceClients =
            new Dictionary<DeviceId, MeteringClient[]>();
        /// <summary>
        /// Constructs a <see cref="DeviceClientMap"/> object.
        /// </summary>
        public DeviceClientMap()
        {

        }
        /// <summary>
        /// Adds a client to a device.
        /// </summary>
        /// <returns>True on success, false if the client is already tracked.</returns>
        public bool AddClient(MeteringClient client, out bool isNewDevice)
        {
            // Set initial state.
            isNewDevice = false;

            // We really do need the device to be valid.
            var deviceId = client.DeviceId;
            // The device id is used as the dictionary key below, and a null key would throw there
            // instead of giving this clearer error.
            if (deviceId == null)
            {
                throw new ArgumentException("Client specifies a null device.", nameof(client));
            }

            // Declared outside the lock only because TryGetValue needs an out variable; it is only
            // read inside the lock.
            MeteringClient[] clients;
            lock (sync)
            {
                // A client can only be tracked once.
                if (IsTracked(client))
                {
                    // A client already tracked, even on a different device, is refused, so each
                    // client appears under at most one device.
                    return false;
                }

                // The arrays are never changed in place; each change stores a new array, so arrays
                // already handed out by FindClients or GetAllClients stay as they were.
                if (deviceClients.TryGetValue(deviceId, out clients))
                {
                    var list = clients.ToList();
                    list.Add(client);
                    deviceClients[deviceId] = list.ToArray();
                }
                else
                {
                    deviceClients[deviceId] = new[] { client };
                    // Reported only when this call created the device entry, so the caller can
                    // start listening to the device once, on its first client.
                    isNewDevice = true;
                }

            }

            return true;
        }
        /// <summary>
        /// Removes a client from a device.
        /// </summary>
        /// <returns>True if this disconnected the client.  False if the device couldn't be found.</returns>
        public bool RemoveClient(MeteringClient client, out bool deviceRemoved)
        {
            // Set initial state.
            deviceRemoved = false;

            // The search goes across every device because the client's own DeviceId is not used
            // here; a client is found under whichever device it was added to.
            lock (sync)
            {
                // Collect this client, but then remove it from the list of all clients
                // that are on this device.
                // O(N) w.r.t. number of clients on a device.
                var deviceEntry =
                    deviceClients.FirstOrDefault(kv => kv.Value.Contains(client));

                // We need the entry to be valid.
                var deviceId = deviceEntry.Key;
                // FirstOrDefault returns a default pair when nothing matches, and its null key is
                // what marks "client not tracked".
                if (deviceId == null)
                    return false;

                // If we're disconnecting the last client, remove the device as well.
                if (deviceEntry.Value.Length == 1)
                {
                    // An entry is never left with an empty array: the last client leaving removes
                    // the device, and deviceRemoved tells the caller it is gone.
                    deviceClients.Remove(deviceId);
                    deviceRemoved = true;
                }
                else
                {
                    var list = deviceEntry.Value.ToList();
                    list.Remove(client);
                    deviceClients[deviceId] = list.ToArray();
                }
            }

            return true;
        }
        /// <summary>
        /// Collects up all the clients and stops tracking them.
        /// </summary>
        public MeteringClient[] TakeAllClients()
        {
            lock (sync)
            {
                // Collect up the result.
                var result =
                    deviceClients
                        .SelectMany(kv => kv.Value)
                        .Distinct()
                        .ToArray();

                // Dump our local data storage.
                deviceClients.Clear();

                // The result is built before Clear, so callers get every client that was tracked
                // at the moment of the call.
                return result;
            }
        }
        /// <summary>
        /// Collects all the clients connected to a particular device
        /// and stops tracking the device.
        /// </summary>
        /// <returns>The clients, or null.</returns>
        internal MeteringClient[] TakeClients(DeviceId deviceId)
        {
            lock (sync)
            {
                MeteringClient[] clients;
                if (!deviceClients.TryGetValue(deviceId, out clients))
                {
                    // Null rather than an empty array means the device was not tracked; when a
                    // device is tracked its array always holds at least one client.
                    return null;
                }

                deviceClients.Remove(deviceId);
                return clients;
            }
        }
        /// <summary>
        /// Finds all the client objects for a device, non destructively.
        /// </summary>
        /// <returns>The client list, or null if the device isn't tracked.</returns>
        internal MeteringClient[] FindClients(DeviceId deviceId)
        {
            lock (sync)
            {
                MeteringClient[] clients;
                if (deviceClients.TryGetValue(deviceId, out clients))
                {
                    return clients;
                }
            }

            return null;
        }
        /// <summary>
        /// Collects all the tracked clients, non destructively.
        /// </summary>
        /// <returns>The clients, or null if there weren't any.</returns>
        internal MeteringClient[] GetAllClients()
        {
            lock (sync)
            {
                // Make a list of all the clients.
                var allClients =
                    deviceClients.SelectMany(kv => kv.Value)
                        .ToArray();

                // Return it if it's got anything.
                if (allClients.Length != 0)
                {
                    return allClients;
                }
            }

            // Null also covers the case where no device is tracked.
            return null;
        }
        /// <summary>
        /// Checks to see if a specified <paramref name="client"/> is
        /// already tracked on any device.
        /// </summary>
        /// <returns>
        /// True if the <see cref="MeteringClient"/> object is already tracked.
        /// </returns>
        private bool IsTracked(MeteringClient client) =>
            deviceClients.Values
                .SelectMany(clients => clients)
                .Any(tracked => tracked == client);
        /// <summary>
        /// This is a public Dispose that is not declared through IDisposable, so a using block
        /// cannot call it.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With disposing false this does nothing, so only an explicit Dispose call clears the map.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            lock (sync)
            {
                deviceClients.Clear();
            }

        }
    }
}
