using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Registry for the project-wide unique UIDs for <see cref="GpiSignalDest"/> objects and
    /// any state change information we emit for GPO routing related clients.
    /// </summary>
    public sealed class GpiSignalDestRegistry
    {
        /// <summary>
        /// Incremental UID value.
        /// </summary>
        private static int _uidCounter;

        /// <summary>
        /// Lazy evaluator for the singleton instance.
        /// </summary>
        private static readonly Lazy<GpiSignalDestRegistry> Singleton =
            new Lazy<GpiSignalDestRegistry>();
    
        /// <summary>
        /// GPI dests by their registered UIDs.
        /// </summary>
        private readonly Dictionary<int, GpiSignalDest> _byUid =
            new Dictionary<int, GpiSignalDest>();

        /// <summary>
        /// GPO state change args for each registered GPI dest by its registered UID. 
        /// </summary>
        private readonly Dictionary<int, GpoStatesEventArgs> _gpoStates =
            new Dictionary<int, GpoStatesEventArgs>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiSignalDestRegistry"/> class.
        /// </summary>
        public GpiSignalDestRegistry()
        { }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static GpiSignalDestRegistry Instance => Singleton.Value;

        /// <summary>
        /// Occurs when a GPO connected GPI transitions state.
        /// </summary>
        public event EventHandler<GpoStatesListValueEventArgs> StatesChanged;

        /// <summary>
        /// Requests a new UID.
        /// </summary>
        /// <returns>The next unused UID.</returns>
        public int RequestNewUid()
        {
            // The counter is static and incremented atomically, so concurrent callers receive
            // distinct UIDs. The first UID is 0.
            return System.Threading.Interlocked.Increment(ref _uidCounter) - 1;
        }

        /// <summary>
        /// Registers a GPI dest object so we can lookup it by UID.
        /// </summary>
        /// <param name="dest">GPI input sink.</param>
        /// <exception cref="ArgumentException">Throw if the UID is already registered.</exception>
        public void Register(GpiSignalDest dest)
        {
            PriroraAssert.Assert(dest != null);
            var uid = dest.Uid;

            // The dest map is locked for add, remove and lookup; the stored states map has its
            // own lock.
            lock (_byUid)
            {
                if (_byUid.ContainsKey(uid))
                {
                    // A duplicate UID throws before subscribing, so a dest is never hooked twice.
                    throw new ArgumentException("GPI dest UID already registered", nameof(dest));
                }

                _byUid.Add(uid, dest);

                // The registry subscribes while registering, so each registered dest's changes
                // feed the combined state list.
                dest.StatesChanged += OnDestStatesChanged;
            }
        }

        /// <summary>
        /// Deregisters a GPI sink.
        /// </summary>
        /// <param name="uid">GPI sink's UID.</param>
        /// <returns>True if the UID was registered; false otherwise.</returns>
        public bool Deregister(int uid)
        {
            lock (_byUid)
            {
                if (!_byUid.ContainsKey(uid))
                {
                    return false;
                }

                var dest = _byUid[uid];
                // Removing a dest also drops its last stored states from the map.
                _byUid.Remove(uid);
                lock (_gpoStates)
                {
                    _gpoStates.Remove(uid);
                }

                dest.StatesChanged -= OnDestStatesChanged;

                return true;
            }
        }

        /// <summary>
        /// Looks up the GPI sink associated with a given UID.
        /// </summary>
        /// <param name="uid">GPI sink UID to lookup.</param>
        /// <returns><see cref="GpiSignalDest"/> object associated with the given UID if previously
        /// registered; null otherwise.</returns>
        public GpiSignalDest Lookup(int uid)
        {
            lock (_byUid)
            {
                return _byUid.ContainsKey(uid) ? _byUid[uid] : null;
            }
        }

        /// <summary>
        /// Handles a state change of a registered GPI dest.
        /// </summary>
        /// <param name="sender">The GPI dest whose states changed.</param>
        /// <param name="e">The new states.</param>
        private void OnDestStatesChanged(object sender, GpoStatesEventArgs e)
        {
            var dest = sender as GpiSignalDest;
            PriroraAssert.Assert(dest != null);

            List<GpoStatesEventArgs> snapshot;
            lock (_gpoStates)
            {
                StoreStates(dest, e);
                snapshot = _gpoStates.Values.ToList();
            }

            // Every change publishes a snapshot of all dests' latest states, not just the one that
            // changed.
            StatesChanged?.Invoke(
                this, new GpoStatesListValueEventArgs(snapshot)
            );
        }

        /// <summary>
        /// Stores the latest states of a GPI dest by its UID.
        /// </summary>
        /// <param name="dest">The GPI dest.</param>
        /// <param name="statesEventArgs">The states to store.</param>
        private void StoreStates(GpiSignalDest dest, GpoStatesEventArgs statesEventArgs)
        {
            PriroraAssert.Assert(dest != null, "dest != null");
            PriroraAssert.Assert(statesEventArgs != null, "statesEventArgs != null");

            var uid = dest.Uid;

            // Each UID keeps only its most recent states, replacing the older entry.
            if (_gpoStates.ContainsKey(uid))
            {
                _gpoStates[uid] = statesEventArgs;
            }
            else
            {
                _gpoStates.Add(uid, statesEventArgs);
            }
        }
    }
}
