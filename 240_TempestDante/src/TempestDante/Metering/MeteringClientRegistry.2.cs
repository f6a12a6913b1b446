/*
 * Tracks metering clients grouped by the device each one names, with every read and write taken
 * under one lock. AddClient refuses a client already registered under any device, comparing by
 * reference, and reports whether it created the device's entry. RemoveClient finds the client's
 * device by scanning every entry and reports whether that entry became empty. Each change builds a
 * new per-device array instead of editing the old one, so arrays handed out by GetClients or
 * GetAllClients do not change later. RemoveAll and Dispose drop every entry.
 */
namespace TempestDante.Metering {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SolteRen;

    using global::PRIRORA.TempestDante.Metering;

    internal class MeteringClientRegistry {

        readonly Object sync = new Object();

        /// <summary>
        /// Each value is replaced by a fresh array on every add or remove, so a caller holding a
        /// returned array keeps a fixed snapshot.
        /// </summary>
        readonly Dictionary<DeviceId, MeteringClient[]> clientsByDevice =
            new Dictionary<DeviceId, MeteringClient[]>();

        public MeteringClientRegistry() {}

        public Boolean AddClient(

            MeteringClient client,

            out Boolean isFirstForDevice

        ) {

            isFirstForDevice = false;

            DeviceId deviceId = client.DeviceId;

            if (deviceId == null) {

                throw new ArgumentException("Client specifies a null device.", nameof(client));
            }

            lock (sync) {

                // The duplicate check covers all devices, so one client object can never sit under
                // two devices; isFirstForDevice stays false here.
                if (IsRegistered(client)) {

                    return false;
                }

                if (clientsByDevice.TryGetValue(deviceId, out MeteringClient[] clients)) {

                    List<MeteringClient> clientList = clients.ToList();

                    clientList.Add(client);

                    clientsByDevice[deviceId] = clientList.ToArray();
                }
                else {

                    clientsByDevice[deviceId] = new[] { client };

                    isFirstForDevice = true;
                }
            }

            return true;
        }

        public Boolean RemoveClient(

            MeteringClient client,

            out Boolean wasLastForDevice

        ) {

            wasLastForDevice = false;

            lock (sync) {

                // When no array holds the client, FirstOrDefault yields the default pair whose Key
                // is null, which the next check treats as not registered.
                KeyValuePair<DeviceId, MeteringClient[]> entry =
                    clientsByDevice.FirstOrDefault(pair => pair.Value.Contains(client));

                DeviceId deviceId = entry.Key;

                if (deviceId == null) {

                    return false;
                }

                // Removing the key instead of leaving an empty array means no device ever maps to
                // an empty array, which is what lets AddClient's missing-key branch signal the
                // first client.
                if (entry.Value.Length == 1) {

                    clientsByDevice.Remove(deviceId);

                    wasLastForDevice = true;
                }
                else {

                    List<MeteringClient> clientList = entry.Value.ToList();

                    clientList.Remove(client);

                    clientsByDevice[deviceId] = clientList.ToArray();
                }
            }

            return true;
        }

        public MeteringClient[] RemoveAll() {

            lock (sync) {

                MeteringClient[] clients = clientsByDevice.SelectMany(
                    
                    pair => pair.Value

                ).Distinct().ToArray();

                clientsByDevice.Clear();

                return clients;
            }
        }

        internal MeteringClient[] RemoveDevice(

            DeviceId deviceId

        ) {

            lock (sync) {

                // Yields the removed device's array, or null when the device had no entry.
                return clientsByDevice.TryGetValue(deviceId, out MeteringClient[] clients) ?

                    clientsByDevice.Remove(deviceId) ? clients : null :

                    null;
            }
        }

        internal MeteringClient[] GetClients(

            DeviceId deviceId

        ) {

            lock (sync) {

                if (clientsByDevice.TryGetValue(deviceId, out MeteringClient[] clients)) {

                    return clients;
                }
            }

            return null;
        }

        internal MeteringClient[] GetAllClients() {

            lock (sync) {

                MeteringClient[] clients = clientsByDevice.SelectMany(
                    
                    pair => pair.Value

                ).ToArray();

                // An empty registry gives null rather than an empty array.
                if (clients.Length != 0) {

                    return clients;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes no lock itself, so callers must already hold sync.
        /// </summary>
        Boolean IsRegistered(

            MeteringClient client

        ) => clientsByDevice.Values.SelectMany(

                clients => clients

            ).Any(registered => ReferenceEquals(registered, client));

        public void Dispose() {

            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed state is held, so a false argument does nothing.
        /// </summary>
        void Dispose(Boolean disposing) {

            if (disposing) {

                lock (sync) {

                    clientsByDevice.Clear();
                }
            }
        }
    }
}
