namespace PRIRORA.GpiIO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NetworkTypes;
    using NetworkTypes.GpioLib;
    using UtilsLib;

    /// <summary>
    /// A central registry for GPIO signal sources, based on uid
    /// </summary>
    public sealed class GpiSelriFenRegistry
    {
        /// <summary>
        /// The next available uid.
        /// </summary>
        private static int nextUid;

        /// <summary>
        /// All of the registered signal sources.
        /// </summary> 
        private readonly Dictionary<int, GpiSelriFen> registeredSources = new Dictionary<int, GpiSelriFen>();

        /// <summary>
        /// Occurs when a change in states occurs.
        /// </summary>
        private EventHandler<GpiStatesListValueEventArgs> statesChanged;

        /// <summary>
        /// Contains the current states of all registered sources.
        /// </summary>
        private readonly Dictionary<int, GpiStatesEventArgs> allStates = new Dictionary<int, GpiStatesEventArgs>();

        /// <summary>
        /// Provides the singleton access to the GpiSelriFenRegistry.
        /// </summary>
        private static readonly Lazy<GpiSelriFenRegistry> instance = new Lazy<GpiSelriFenRegistry>();

        /// <summary>
        /// Gets the singleton instance of the GpiSelriFenRegistry.
        /// </summary>
        public static GpiSelriFenRegistry Instance
        {
            get
            {
                return GpiSelriFenRegistry.instance.Value;
            }
        }

        /// <summary>
        /// Occurs when a change in states occurs.
        /// </summary>
        public event EventHandler<GpiStatesListValueEventArgs> StatesChanged
        {
            add
            {
                this.statesChanged += value;
            }
            remove
            {
                this.statesChanged -= value;
            }
        }

        /// <summary>
        /// Request a new uid, which is only considered valid if 
        /// registered before the next call to RequestNewUid.
        /// </summary>
        /// <returns>
        /// The new uid.
        /// </returns>
        public int RequestNewUid()
        {
            // Uids increase from 0 and are not reused after Deregister; the increment is atomic,
            // so concurrent callers receive distinct uids.
            return System.Threading.Interlocked.Increment(ref nextUid) - 1;
        }

        /// <summary>
        /// Registers the specified GpiSelriFen with the Uid
        /// specified in its Uid property.
        /// Throws if a source with the same uid is already registered.
        /// </summary>
        /// <param name="source">
        /// The source of the GpiSelriFenRegistry to register.
        /// </param>
        public void Register(GpiSelriFen source)
        {
            PriroraAssert.Assert(source != null);

            int uid = source.Uid;
            lock (this.registeredSources)
            {
                if (this.registeredSources.ContainsKey(uid))
                {
                    // Throwing here leaves the registry unchanged and the source unsubscribed.
                    throw new ArgumentException("GPI source UID already registered", "source");
                }

                this.registeredSources.Add(uid, source);
                // Subscribing inside the lock keeps registration and subscription together for a
                // given uid.
                source.StatesChanged += this.HandleSourceStatesChanged;
            }
        }

        /// <summary>
        /// Deregisters the GpiSelriFen with the specified uid.
        /// </summary>
        /// <param name="uid">
        /// The uid of the source.
        /// </param>
        /// <returns>
        /// True if a source was deregistered.
        /// </returns>
        public bool Deregister(int uid)
        {
            lock (this.registeredSources)
            {
                if (!this.registeredSources.Any(pair => pair.Key == uid))
                {
                    return false;
                }

                var source = this.registeredSources[uid];
                this.registeredSources.Remove(uid);
                // The source's last states are removed from allStates so later StatesChanged
                // lists no longer include them.
                source.StatesChanged -= this.HandleSourceStatesChanged;
                lock (this.allStates)
                {
                    this.allStates.Remove(uid);
                }

                return true;
            }
        }

        /// <summary>
        /// Looks up the GpiSelriFen with the specified uid.
        /// </summary>
        /// <param name="uid">
        /// The uid of the source.
        /// </param>
        /// <returns>
        /// The source, or null if none is registered.
        /// </returns>
        public GpiSelriFen Lookup(int uid)
        {
            lock (this.registeredSources)
            {
                return this.registeredSources.ContainsKey(uid) ? this.registeredSources[uid] : null;
            }
        }

        /// <summary>
        /// Handles StateChanged events from all registered sources.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The GpiStatesEventArgs for this update.
        /// </param>
        private void HandleSourceStatesChanged(object sender, GpiStatesEventArgs e)
        {
            var source = sender as GpiSelriFen;
            PriroraAssert.Assert(source != null);

            // The stored states are updated first, so the list raised below includes this change.
            this.UpdateAllStates(source, e);

            var states = new List<GpiStatesEventArgs>();
            lock (this.allStates)
            {
                // A copy is taken under the lock so listeners can enumerate it while other sources
                // keep updating allStates.
                states = this.allStates.Values.ToList();
            }

            var localEvent = this.statesChanged;
            if (localEvent != null)
            {
                // Listeners receive the states of every source that has reported at least once,
                // not only the one that changed.
                localEvent(this, new GpiStatesListValueEventArgs(states));
            }
        }

        /// <summary>
        /// Adds or updates the states for the specified source.
        /// </summary>
        /// <param name="source">
        /// The GpiSelriFen, must not be null.
        /// </param>
        /// <param name="statesEventArgs">
        /// The GpiStatesEventArgs object, must not be null.
        /// </param>
        private void UpdateAllStates(GpiSelriFen source, GpiStatesEventArgs statesEventArgs)
        {
            PriroraAssert.Assert(source != null, "source != null");
            PriroraAssert.Assert(statesEventArgs != null, "statesEventArgs != null");

            int uid = source.Uid;
            lock (this.allStates)
            {
                // Each uid keeps only its most recent GpiStatesEventArgs; earlier ones are
                // replaced.
                if (this.allStates.ContainsKey(uid))
                {
                    this.allStates[uid] = statesEventArgs;
                    return;
                }

                this.allStates.Add(uid, statesEventArgs);
            }
        }
    }
}
