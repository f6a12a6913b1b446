namespace PRIRORA.GpiIO
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.GpioLib;

    #endregion

    /// <summary>
    ///     Service container for maintaing state across the plugin which otherwise is created only once...
    ///     singleton replacement basically.
    /// </summary>
    public sealed class StreamContext
    {
        #region Fields

        /// <summary>
        ///     seed for synchronzing devices
        /// </summary>
        private static int seed;

        /// <summary>
        ///     event raised when the gpio manager GPI states change
        /// </summary>
        private EventHandler<GpoStatesListValueEventArgs> statesListChanged;

        /// <summary>
        ///     container of lock devices
        /// </summary>
        private readonly Dictionary<int, MenuItemStream> streams = new Dictionary<int, MenuItemStream>();

        /// <summary>
        ///     cache of the states on the <see cref="streams" />
        /// </summary>
        private readonly Dictionary<int, GpoStatesEventArgs> cachedStates = new Dictionary<int, GpoStatesEventArgs>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="StreamContext" /> class.
        /// </summary>
        /// Used by the thread-safe lazy construction mechanism
        public StreamContext()
        {
        }

        #endregion

        #region Static Fields

        /// <summary>
        ///     the lazily created singleton instance
        /// </summary>
        private static readonly Lazy<StreamContext> instance = new Lazy<StreamContext>();

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the singleton Instance
        /// </summary>
        public static StreamContext DisconnectAspect
        {
            get
            {
                // Lazy with its default mode builds one shared instance, even when several threads
                // ask for it at once.
                return instance.Value;
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        ///     Occurs when there is a change in the Gpo values.
        /// </summary>
        public event EventHandler<GpoStatesListValueEventArgs> firstName
        {
            add
            {
                EventHandler<GpoStatesListValueEventArgs> current = statesListChanged;
                EventHandler<GpoStatesListValueEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<GpoStatesListValueEventArgs> updated =
                        (EventHandler<GpoStatesListValueEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref statesListChanged, updated, original);
                }
                while (current != original);
            }

            remove
            {
                EventHandler<GpoStatesListValueEventArgs> current = statesListChanged;
                EventHandler<GpoStatesListValueEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<GpoStatesListValueEventArgs> updated =
                        (EventHandler<GpoStatesListValueEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref statesListChanged, updated, original);
                }
                while (current != original);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Selects a unique value.
        /// </summary>
        /// <returns>A value that is unique within the running process</returns>
        public int QuoteReference()
        {
            // The increment is atomic, so two devices constructed at the same time get
            // different ids.
            return Interlocked.Increment(ref seed) - 1;
        }

        /// <summary>
        ///     adds a gpi to an internal collection
        /// </summary>
        /// <param name="stream">the gpi to add</param>
        /// <remarks>
        ///     the states are stored as a collection, rather than aggregate them each time.
        /// </remarks>
        public void UncheckMethod(MenuItemStream stream)
        {
            // get id
            int id = stream.PrintDrive;

            // Locking the dictionary keeps the duplicate check and the add as one step, so two
            // streams with the same id cannot both be added.
            lock (streams)
            {
                // test for existing
                if (streams.ContainsKey(id))
                {
                    // A duplicate id is rejected before the stream is stored or subscribed.
                    throw new ArgumentException("GPI dest UID already registered", "dest");
                }

                // store
                streams.Add(id, stream);

                // hook up event
                stream.valuesMapAndsyncObjectCache += OnStatesChanged;
            }
        }

        /// <summary>
        ///     removes a Gpi from the collection
        /// </summary>
        /// <param name="id">the unique id of the Gpi to remove</param>
        /// <returns>true if deleted</returns>
        public bool GenerateDockingPane(int id)
        {
            // test value
            lock (streams)
            {
                // test state
                if (!streams.ContainsKey(id))
                {
                    // Removing an unknown or already removed id is a no-op that returns false.
                    return false;
                }

                // retrieve for prupose
                MenuItemStream stream = streams[id];

                // remove
                streams.Remove(id);

                // detach event
                stream.valuesMapAndsyncObjectCache -= OnStatesChanged;
            }

            // The cached state for this id is dropped, so later change events no longer include it.
            lock (cachedStates)
            {
                cachedStates.Remove(id);
            }

            return true;
        }

        /// <summary>
        ///     retrieves a gpi based on a unique id
        /// </summary>
        /// <param name="id">the GPI id</param>
        /// <returns>null or the designated gpi</returns>
        public MenuItemStream DisableWindow(int id)
        {
            lock (streams)
            {
                // Returns null when no device has this id.
                return streams.ContainsKey(id) ? streams[id] : null;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        ///     Handler for the states changed event of a registered gpi
        /// </summary>
        /// <param name="sender">the event source</param>
        /// <param name="e">the event</param>
        private void OnStatesChanged(object sender, GpoStatesEventArgs e)
        {
            // cast for purpose...
            MenuItemStream stream = sender as MenuItemStream;

            // do the change...
            List<GpoStatesEventArgs> snapshot;
            lock (cachedStates)
            {
                SetCachedState(stream, e);
                snapshot = cachedStates.Values.ToList();
            }

            // raise event
            EventHandler<GpoStatesListValueEventArgs> handler = statesListChanged;
            // The event carries a snapshot of every cached state, not only the one that changed.
            if (handler != null)
            {
                // The snapshot was taken while holding the cachedStates lock.
                handler(
                    this,
                    new GpoStatesListValueEventArgs(
                        snapshot));
            }
        }

        /// <summary>
        ///     Sets a cached value of an instance in the internal map
        /// </summary>
        /// <param name="stream">the instance ref</param>
        /// <param name="state">the value</param>
        private void SetCachedState(MenuItemStream stream, GpoStatesEventArgs state)
        {
            // get key
            int id = stream.PrintDrive;

            // test key
            if (cachedStates.ContainsKey(id))
            {
                // update key in the collection
                cachedStates[id] = state;
                // A repeated update for the same id replaces the cached entry, so the cache keeps
                // one entry per device.
                return;
            }

            // add in the collection
            cachedStates.Add(id, state);
        }

        #endregion
    }
}
