using SolteRen;
using PRIRORA.TempestDante.Metering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TempestDante.Metering
{
    /// <summary>
    /// Represents a repository of <see cref="MeteringClient"/> objects that can be adapted for audio levels.
    /// </summary>
    internal class MeteringClientGroup
    {
        #region Fields
        /// <summary>
        /// Provides synchronisation during read and write access.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Maintains a dictionary of <see cref="MeteringClient"/> references, keyed to a Dante device identifier.
        /// </summary>
        private readonly Dictionary<DeviceId, MeteringClient[]> clientsByDevice = new Dictionary<DeviceId, MeteringClient[]>();
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of this <see cref="MeteringClientGroup"/> class.
        /// </summary>
        public MeteringClientGroup()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Attaches a <see cref="MeteringClient"/> to the group.
        /// </summary>
        /// <param name="client">Specifies the client.</param>
        /// <param name="startMetering">Receives <see langword="true"/> when metering is required for the client.</param>
        /// <returns>
        /// <see langword="true"/> if the client is added to the group,
        /// or <see langword="false"/> if the client already exists in the group.
        /// </returns>
        public bool Add(MeteringClient client, out bool startMetering)
        {
            // The out value is false on every path except the one that creates a new device entry,
            // including the duplicate and exception paths.
            startMetering = false;
            DeviceId deviceId = client.DeviceId;
            // The device identifier is read once before the lock, and a client with no device is
            // rejected before any state is touched.
            if (deviceId is null)
            {
                throw new ArgumentException("Client specifies a null device.", "client");
            }

            lock (syncRoot)
            {
                // Duplicates are found by reference across every device, so the same client cannot
                // be registered twice, even under a different device.
                if (Contains(client))
                {
                    return false;
                }

                // The array is replaced rather than changed in place, so arrays already handed out
                // by GetClients or GetAllClients stay unchanged.
                if (clientsByDevice.TryGetValue(deviceId, out MeteringClient[] clients))
                {
                    List<MeteringClient> list = clients.ToList();
                    list.Add(client);
                    clientsByDevice[deviceId] = list.ToArray();
                }
                else
                {
                    clientsByDevice[deviceId] = new[] { client };
                    // Only the first client for a device asks for metering to start; later clients
                    // share the metering already running.
                    startMetering = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes a <see cref="MeteringClient"/> from the group.
        /// </summary>
        /// <param name="client">Specifies the client to remove.</param>
        /// <param name="stopMetering">Receives <see langword="true"/> if metering may be terminated,
        /// otherwise <see langword="false"/>.</param>
        /// <returns><see langword="true"/> if the client was removed from the group, otherwise <see langword="false"/>.</returns>
        public bool Remove(MeteringClient client, out bool stopMetering)
        {
            stopMetering = false;

            ClientContext ctx = new ClientContext();
            ctx.client = client;

            KeyValuePair<DeviceId, MeteringClient[]> found;
            DeviceId deviceId;

            lock (syncRoot)
            {
                // The search runs over the entries in dictionary order and takes the first device
                // whose array holds the client; Add keeps each client under one device.
                found = clientsByDevice.FirstOrDefault(ctx.ContainsClient);
                deviceId = found.Key;
                // DeviceId is a reference type, so FirstOrDefault yields a null key when no device
                // holds the client.
                if (deviceId is null)
                {
                    return false;
                }

                // The last client for a device removes the whole entry and signals that metering
                // for that device may stop.
                if (found.Value.Length == 1)
                {
                    clientsByDevice.Remove(deviceId);
                    stopMetering = true;
                }
                else
                {
                    // A copy is edited and stored back, so arrays already returned to callers are
                    // not changed.
                    List<MeteringClient> list = found.Value.ToList();
                    list.Remove(ctx.client);
                    clientsByDevice[deviceId] = list.ToArray();
                }
            }
            return true;
        }

        /// <summary>
        /// Publishes all clients within the group, and clears the group.
        /// </summary>
        /// <returns>An array of <see cref="MeteringClient"/> instances.</returns>
        public MeteringClient[] TakeAll()
        {
            lock (syncRoot)
            {
                // Distinct guards against a client appearing more than once across devices before
                // the group is emptied.
                MeteringClient[] answer = clientsByDevice
                    .SelectMany((keyValue) => keyValue.Value).Distinct().ToArray();
                clientsByDevice.Clear();
                return answer;
            }
        }

        /// <summary>
        /// Returns the registered clients for a specified device identifier, removing them in the process.
        /// </summary>
        /// <param name="deviceId">Specifies a device identifier.</param>
        internal MeteringClient[] TakeClients(DeviceId deviceId)
        {
            lock (syncRoot)
            {
                if (!clientsByDevice.TryGetValue(deviceId, out MeteringClient[] answer))
                {
                    return null;
                }

                // The entry is removed under the same lock as the read, so no other caller can
                // take the same clients.
                clientsByDevice.Remove(deviceId);
                return answer;
            }
        }

        /// <summary>
        /// Returns the registered clients for a specified device identifier.
        /// </summary>
        /// <param name="deviceId">Specifies a device identifier.</param>
        internal MeteringClient[] GetClients(DeviceId deviceId)
        {
            lock (syncRoot)
            {
                if (clientsByDevice.TryGetValue(deviceId, out MeteringClient[] answer))
                {
                    return answer;
                }
            }
            // Null, not an empty array, is returned for an unknown device.
            return null;
        }

        /// <summary>
        /// Returns all registered clients.
        /// </summary>
        internal MeteringClient[] GetAllClients()
        {
            lock (syncRoot)
            {
                MeteringClient[] answer = clientsByDevice
                    .SelectMany((keyValue) => keyValue.Value).ToArray();
                // An empty group gives null rather than an empty array, so callers must check for
                // null.
                if (answer.Length > 0)
                {
                    return answer;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines if a specified client is contained within the group.
        /// </summary>
        /// <param name="client">Specifies the client.</param>
        /// <returns>True if the client exists, otherwise false.</returns>
        private bool Contains(MeteringClient client)
        {
            ClientMatchContext ctx = new ClientMatchContext();
            ctx.client = client;
            return clientsByDevice.Values.SelectMany(
                (array) => array).Any(ctx.Matches);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposes this instance of the <see cref="MeteringClientGroup"/> type.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the type.
            Dispose(true);
            // Suppress finalisation.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this instance of the <see cref="MeteringClientGroup"/> type.
        /// </summary>
        /// <param name="disposing">True if to dispose of managed resources.</param>
        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose call clears the dictionary; there is no finalizer path
            // that does work.
            if (!disposing)
            {
                return;
            }
            lock (syncRoot)
            {
                clientsByDevice.Clear();
            }
        }
        #endregion

        #region Context Classes
        /// <summary>
        /// Maintains a reference to a <see cref="MeteringClient"/>.
        /// </summary>
        private sealed class ClientContext
        {
            /// <summary>
            /// Specifies a Dante metering client.
            /// </summary>
            public MeteringClient client;

            public ClientContext()
            {
            }

            /// <summary>
            /// Determines if the device group contains the client member.
            /// </summary>
            /// <param name="entry">Specifies the device group.</param>
            internal bool ContainsClient(KeyValuePair<DeviceId, MeteringClient[]> entry) => entry.Value.Contains(client);
        }

        /// <summary>
        /// Maintains a reference to a <see cref="MeteringClient"/>.
        /// </summary>
        private sealed class ClientMatchContext
        {
            /// <summary>
            /// Specifies a Dante metering client.
            /// </summary>
            public MeteringClient client;

            public ClientMatchContext()
            {
            }

            /// <summary>
            /// Determines if the client member equals the specified client.
            /// </summary>
            /// <param name="other">Specifies the client.</param>
            internal bool Matches(MeteringClient other) => ReferenceEquals(other, client);
        }
        #endregion
    }
}
