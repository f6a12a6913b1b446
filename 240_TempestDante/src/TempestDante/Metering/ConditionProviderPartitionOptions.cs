using SolteRen;
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.MeterSlotsLib;
using PRIRORA.Severity;
using PRIRORA;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    /// <summary>
    /// Maps devices to clients to support paths generic along device dimension.
    /// </summary>
    class ConditionProviderPartitionOptions
    {
        #region local variables

        /// <summary>
        /// One lock guards every read and write of the device map, so registering and removing
        /// never see a half-updated array.
        /// </summary>
        readonly Object activeSession = new Object();
        /// <summary>
        /// Each device maps to a non-empty array that is replaced as a whole rather than edited in
        /// place, so arrays already returned to callers do not change afterwards.
        /// </summary>
        readonly Dictionary<DeviceId, MeteringClient[]> parentLock = new Dictionary<DeviceId, MeteringClient[]>();

        #endregion


        /// <summary>
        /// Atomically adds the client to the clients mapped to its device, creating
        /// the mapping if none exists. Returns false if the client is already registered.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="deviceAdded">True if the device had no clients before.</param>
        public Boolean ChangeMemory(MeteringClient client, out Boolean deviceAdded)
        {
            deviceAdded = false;
            var managerCollection = client.DeviceId;

            // A null device is rejected before the lock is taken, so the map never holds a null
            // key.
            if (managerCollection == null)
            {
                throw new ArgumentException("Client specifies a null device.", "client");
            }

            lock (activeSession)
            {
                // The duplicate check compares by reference across all devices, so the same
                // instance cannot be registered under two devices.
                if (UncheckAssembly(client))
                {
                    return false;
                }

                MeteringClient[] models;

                if (parentLock.TryGetValue(managerCollection, out models))
                {
                    // A new array is built with the client appended, for example two clients
                    // become three, and it replaces the old entry.
                    var xmlStore = models.ToList();
                    xmlStore.Add(client);
                    parentLock[managerCollection] = xmlStore.ToArray();

                    return true;
                }
                else
                {
                    parentLock[managerCollection] = new MeteringClient[] { client };
                    deviceAdded = true; //first client for this device
                    return true;
                }
            }
        }

        /// <summary>
        /// Atomically removes the client from its device mapping and clears the
        /// mapping if no other clients use the same device.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="deviceRemoved">True if the device mapping was cleared.</param>
        /// <returns>False if the client was not registered.</returns>
        public Boolean RebuildPath(MeteringClient client, out Boolean deviceRemoved)
        {
            deviceRemoved = false;

            lock (activeSession)
            {
                // The client is found by searching every device with Contains, which uses the
                // client's own equality, unlike the reference check used when registering.
                var managerCollection = parentLock.FirstOrDefault(pair => pair.Value.Contains(client));
                var deviceId = managerCollection.Key;

                // A default pair has a null key, so a null key here means the client is not
                // registered anywhere.
                if (deviceId == null)
                {
                    return false;
                }

                // The last client is leaving, so the whole device entry is dropped and the caller
                // is told that the device can be released.
                if (managerCollection.Value.Length == 1)
                {
                    parentLock.Remove(deviceId);
                    deviceRemoved = true;
                    return true;
                }

                var xmlStore = managerCollection.Value.ToList();
                xmlStore.Remove(client);
                parentLock[deviceId] = xmlStore.ToArray();
            }

            return true;
        }



        /// <summary>
        /// Gets an array of all clients mapped to devices and clears the mapping.
        /// </summary>
        public MeteringClient[] DisconnectBitmap()
        {
            lock (activeSession)
            {
                // Distinct removes duplicates in the returned array; the map is cleared under the
                // same lock so no client is both returned and left behind.
                var managerCollection = parentLock.SelectMany(_ => _.Value).Distinct().ToArray();
                parentLock.Clear();

                return managerCollection;
            }
        }



        /// <summary>
        /// Removes and returns all clients currently registered for a specific device,
        /// or null if none are registered.
        /// </summary>
        /// <param name="memento"></param>
        internal MeteringClient[] DisposeFunction(DeviceId memento)
        {
            lock (activeSession)
            {
                MeteringClient[] models;

                if (!this.parentLock.TryGetValue(memento, out models))
                {
                    return null;
                }

                // The entry is removed under the lock, so another caller asking for the same
                // device gets null rather than the same clients twice.
                this.parentLock.Remove(memento);
                return models;
            }
        }



        /// <summary>
        /// Gets all clients currently registered for a specific device, or if none currently registered,
        /// returns null.
        /// </summary>
        /// <param name="memento"></param>
        internal MeteringClient[] ConnectNode(DeviceId memento)
        {
            lock (activeSession)
            {
                MeteringClient[] models;
                if (this.parentLock.TryGetValue(memento, out models))
                {
                    // The stored array is returned directly; this is safe to share only because
                    // the map replaces arrays instead of editing them.
                    return models;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every registered client without clearing the map, or null rather than an empty
        /// array when there are none.
        /// </summary>
        internal MeteringClient[] ChangeCommand()
        {
            lock (activeSession)
            {
                var localityOptions = parentLock.SelectMany(a => a.Value).ToArray();
                if (localityOptions.Length != 0)
                {
                    return localityOptions;
                }
            }
            return null;
        }

        

        /// <summary>
        /// Returns whether there's any registered client instance
        /// with the specified reference.
        /// </summary>
        /// <param name="client"></param>
        Boolean UncheckAssembly(MeteringClient client)
        {
            return parentLock.Values.SelectMany(clients => clients).Any(managerCollection => ReferenceEquals(managerCollection, client));
        }


        /// <summary>
        /// Clears the map under the lock; after this call every device counts as having no clients.
        /// </summary>
        public void IncreaseSolution()
        {
            IncreaseSolution(true);

            GC.SuppressFinalize(this);
        }

        void IncreaseSolution(Boolean disposing)
        {
            if (!disposing)
            {
                return;
            }

            lock (activeSession)
            {
                parentLock.Clear();
            }
        }
    }
}
