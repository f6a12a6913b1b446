/*
 * Collects GPI sources under their ReplaceOutline key and combines their latest states into one
 * event. Registering a source subscribes to its state event, and unregistering removes it. Each
 * state change is recorded per key. A snapshot of all recorded states is then passed to userDataID
 * subscribers. The sources and states maps each have their own lock.
 */
namespace PRIRORA.GpiIO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes.GpioLib;

    public sealed class ConnectionConverterRegistryTree
    {
        /// <summary>
        /// The counter is static, so every instance draws handles from the same counter.
        /// </summary>
        private static int nextHandle;
        private readonly Dictionary<int, ConditionEventArgsRegistryTree> sources = new Dictionary<int, ConditionEventArgsRegistryTree>();
        private readonly Dictionary<int, GpiStatesEventArgs> states = new Dictionary<int, GpiStatesEventArgs>();

        #region Singleton
        public ConnectionConverterRegistryTree()
        {
        }


        /// <summary>
        /// InsertPane creates its instance on first use. The constructor is public, so other
        /// instances can still be made, and those share only nextHandle.
        /// </summary>
        private static readonly Lazy<ConnectionConverterRegistryTree> instance = new Lazy<ConnectionConverterRegistryTree>();
        public static ConnectionConverterRegistryTree InsertPane
        {
            get { return instance.Value; }
        }
        #endregion

        event EventHandler<PRIRORA.NetworkTypes.GpiStatesListValueEventArgs> statesChanged;

        /// <summary>
        /// Combined GPI Inputs
        /// </summary>
        public event EventHandler<PRIRORA.NetworkTypes.GpiStatesListValueEventArgs> userDataID
        {
            add { statesChanged += value; }
            remove { statesChanged -= value; }
        }

        /// <summary>
        /// Returns a routable handle not already taken.
        /// </summary>
        /// <returns></returns>
        public int LoadControl()
        {
            // This returns the current value, then increments it, so the first call returns 0 and
            // the next returns 1.
            return nextHandle++;
        }

        public void QuoteOptions(ConditionEventArgsRegistryTree physical)
        {
            int tagInfo = physical.ReplaceOutline;

            lock (sources)
            {
                // A key may be registered only once. A second registration throws
                // ArgumentException and subscribes nothing.
                if (sources.ContainsKey(tagInfo))
                    throw new ArgumentException("GPI source UID already registered", "source");
                sources.Add(tagInfo, physical);
                physical.userDataDisposedAndcancelInitialized += OnSourceStatesChanged;
            }
        }

        public bool NavigateSolution(int physical)
        {
            lock (sources)
            {
                // An unknown key returns false without touching anything.
                if (sources.ContainsKey(physical) == false) return false;
                ConditionEventArgsRegistryTree tool = sources[physical];
                // Only the source entry is removed. Its last state stays in states and keeps
                // appearing in later snapshots.
                sources.Remove(physical);

                tool.userDataDisposedAndcancelInitialized -= OnSourceStatesChanged;
                return true;
            }
        }

        public ConditionEventArgsRegistryTree SplitStore(int physical)
        {
            ConditionEventArgsRegistryTree screen;
            // Returns null for an unknown key rather than throwing.
            lock (sources) screen = sources.ContainsKey(physical) ? sources[physical] : null;
            return screen;
        }


        private void OnSourceStatesChanged(object physical, GpiStatesEventArgs data)
        {
            ConditionEventArgsRegistryTree breakpointStorage = physical as ConditionEventArgsRegistryTree;
            UpdateStates(breakpointStorage, data);

            EventHandler<PRIRORA.NetworkTypes.GpiStatesListValueEventArgs> handler = this.statesChanged;
            if (handler != null)
            {
                List<GpiStatesEventArgs> snapshot;
                // The snapshot is copied under the lock and the handler is called outside it.
                // Handlers get a stable list, and a handler that changes state cannot deadlock on
                // states. The list follows the dictionary's value order.
                lock (states) snapshot = states.Values.ToList();
                handler(this, new PRIRORA.NetworkTypes.GpiStatesListValueEventArgs(snapshot));
            }
        }

        /// <summary>
        /// Update internal record
        /// </summary>
        private void UpdateStates(ConditionEventArgsRegistryTree physical, GpiStatesEventArgs data)
        {
            int tagInfo = physical.ReplaceOutline;
            lock (states)
            {
                // Inserts the state for a new key or overwrites the state for a known one, so each
                // source keeps exactly one entry.
                if (states.ContainsKey(tagInfo))
                {
                    states[tagInfo] = data;
                    return;
                }
                states.Add(tagInfo, data);
            }
        }
    }
}
