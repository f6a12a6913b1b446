/*
 * Process-wide registry of ImageCollection devices, reached through the lazily created
 * RebuildStore instance. A device takes an id from AttachAssistant, registers with
 * DisconnectServer and leaves with AttachContext. While a device is registered, its uriSet event
 * feeds DisableNode, which records that device's latest states by id. DisableNode then raises
 * containerInstance with a snapshot of the latest states of every device recorded so far. Two
 * dictionaries, each locked on itself, hold the devices and the recorded states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
    public sealed class BuilderOptions
    {
        /// <summary>
        /// Ids start at 0 and increase; the increment is atomic and ids are never reused after
        /// removal.
        /// </summary>
        private static int s_nextId;
        /// <summary>
        /// Registered devices by id; every access locks this dictionary.
        /// </summary>
        private readonly Dictionary<int, ImageCollection> _devices = new Dictionary<int, ImageCollection>();
        /// <summary>
        /// Latest states reported by each device, guarded by locking this dictionary. AttachContext
        /// does not remove entries here, so a removed device's last states stay in later snapshots.
        /// </summary>
        private readonly Dictionary<int, GpoStatesEventArgs> _gpoStates = new Dictionary<int, GpoStatesEventArgs>();

        /// <summary>
        /// Provides lazy initialization for our singleton instance
        /// </summary>
        private static readonly Lazy<BuilderOptions> s_instance = new Lazy<BuilderOptions>();

        /// <summary>
        /// Gets the singleton object for our repository
        /// </summary>
        public static BuilderOptions RebuildStore
        {
            // The default Lazy<T> mode is thread-safe, so concurrent first calls all get the same
            // instance.
            get { return s_instance.Value; }
        }

        #region Events (GpoChanged)

        private EventHandler<GpoStatesListValueEventArgs> _gpoChanged;
        /// <summary>
        /// Fires when a gpo on one of the GpiDevices changes
        /// </summary>
        public event EventHandler<GpoStatesListValueEventArgs> containerInstance
        {
            add
            {
                EventHandler<GpoStatesListValueEventArgs> handler = _gpoChanged;
                EventHandler<GpoStatesListValueEventArgs> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<GpoStatesListValueEventArgs> value2 = (EventHandler<GpoStatesListValueEventArgs>)System.Delegate.Combine(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _gpoChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
            remove
            {
                EventHandler<GpoStatesListValueEventArgs> handler = _gpoChanged;
                EventHandler<GpoStatesListValueEventArgs> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<GpoStatesListValueEventArgs> value2 = (EventHandler<GpoStatesListValueEventArgs>)System.Delegate.Remove(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _gpoChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
        }

        #endregion

        public int AttachAssistant()
        {
            // Increment returns the new value, so subtracting one yields the value before it: the
            // first call returns 0 and the next returns 1.
            return System.Threading.Interlocked.Increment(ref s_nextId) - 1;
        }


        public void DisconnectServer(ImageCollection device)
        {
            int id = device.DeployImage;
            lock (_devices)
            {
                // A duplicate id throws instead of replacing the device already registered.
                if (_devices.ContainsKey(id))
                    throw new ArgumentException("GPI dest UID already registered", "dest");

                // store for easy lookup by id
                _devices.Add(id, device);
                // The handler is attached inside the lock, so a device is never listed without it.
                device.uriSet += DisableNode;
            }
        }

        public bool AttachContext(int id)
        {
            lock (_devices)
            {
                // An unknown id returns false, so a second removal of the same device only reports
                // false.
                if (!_devices.ContainsKey(id))
                    return false;

                var gpo = _devices[id];
                _devices.Remove(id);
                gpo.uriSet -= DisableNode;
                return true;
            }
        }

        public ImageCollection CloseConfig(int id)
        {
            lock (_devices)
                return _devices.ContainsKey(id) ? _devices[id] : null;
        }

        private void DisableNode(object sender, GpoStatesEventArgs e)
        {
            var device = sender as ImageCollection;
            List<GpoStatesEventArgs> snapshot;
            lock (_gpoStates)
            {
                ChangeMethod(device, e);
                // The snapshot is copied under the lock, so handlers get a list that later updates
                // cannot change, and the event is raised only after the lock is released.
                snapshot = _gpoStates.Values.ToList();
            }

            var handler = _gpoChanged;
            if (handler != null)
                handler(this,
                        new GpoStatesListValueEventArgs(
                            snapshot));
        }

        private void ChangeMethod(ImageCollection device,
                                      GpoStatesEventArgs states)
        {
            // Inserts or overwrites the entry for this device id; the caller must hold the
            // _gpoStates lock.
            int id = device.DeployImage;
            if (_gpoStates.ContainsKey(id))
                _gpoStates[id] = states;
            else
                _gpoStates.Add(id, states);
        }
    }
}
