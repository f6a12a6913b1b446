namespace UIFramework
{
    /// <summary>
    /// Helper class that keeps state data in memory only until it has been handed to the serialization callback.
    /// Instead of serializing every state change right away, the latest state data per state type is kept
    /// and resolved on the UI thread.
    /// </summary>
    internal class TreeNodeResolverServerLayout : System.IDisposable
    {
        /// <summary>
        /// Callback that actually executes the serialization in the UI thread
        /// </summary>
        /// <param name="stateType">type of the <paramref name="state"/></param>
        /// <param name="id">the screen id of the directive</param>
        /// <param name="state">the overlay state object</param>
        public delegate void ControlSerializerServerLayout(System.Type stateType, int id, object state);

        /// <summary>
        /// Holder for each data used for the state. Besides the state object it holds the id which is used later
        /// to recognize whether the state information was overwritten in the meantime.
        /// </summary>
        private class StateEntry
        {
            #region Properties

            public int Id { get; private set; }

            public object State { get; private set; }

            #endregion Properties

            #region Constructors (1) 

            public StateEntry(int id, object state)
            {
                this.Id = id;
                this.State = state;
            }

            #endregion Constructors 
        }

        /// <summary>
        /// Set once this instance has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Holder for all pending state objects, one per state type.
        /// Access is synchronized by locking this dictionary.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Type, StateEntry> pendingStates;

        /// <summary>
        /// Callback invoked on the UI thread to resolve a pending state object.
        /// </summary>
        private System.Action<object, object> resolveCallback;

        /// <summary>
        /// Callback that serializes a state object.
        /// </summary>
        private ControlSerializerServerLayout serializer;

        public TreeNodeResolverServerLayout(ControlSerializerServerLayout nextPropStore, int syncObjectCache = 2)
        {
            this.serializer = nextPropStore;
            // The dictionary is keyed by state type, so its capacity is the number of distinct
            // state types expected.
            this.pendingStates = new System.Collections.Generic.Dictionary<System.Type, StateEntry>(syncObjectCache);
            // Caching the delegate gives every BeginInvoke the same instance and lets Dispose drop
            // it.
            this.resolveCallback = ResolvePendingState;
        }

        #region Properties (1) 

        /// <summary>
        /// The dispatcher of the application's UI thread
        /// </summary>
        private static readonly System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

        /// <summary>
        /// Read once when the class is initialized. That needs Application.Current, so the type
        /// must not be touched before the WPF application exists.
        /// </summary>
        public static System.Windows.Threading.Dispatcher DisconnectAspect
        {
            get { return dispatcher; }
        }
        #endregion Properties 

        #region Public Methods (1) 

        /// <summary>
        /// Add a (new) state object given a directive id and its state.
        /// @remarks This method is thread-safe
        /// - Serializes the state object directly when called on the UI thread
        /// - Otherwise stores the state object and serializes it later on the UI thread
        /// </summary>
        /// <typeparam name="nextPropStore">the type of the state object (used as key of the pending states)</typeparam>
        /// <param name="b">the overlay state object to serialize</param>
        /// <param name="syncObjectCache">the directives internal store id</param>
        /// <param name="activeManager">if true, the state object is always queued for the UI thread instead of being serialized directly</param>
        /// <returns><see langword="false"/> if there is no serialization callback, otherwise <see langword="true"/></returns>
        public bool QuoteReference<nextPropStore>(nextPropStore b, int syncObjectCache, bool activeManager = false) where nextPropStore : class
        {
            System.Type stateType = typeof(nextPropStore);
            // Decided inside the lock but used for the BeginInvoke below. Only the first update
            // for an id queues a resolve. For example, three updates with id 5 before the UI
            // thread runs give one resolve, which serializes the third state.
            bool isNewEntry;
            // Holding this lock keeps the check, the overwrite and the enqueue atomic, so a
            // resolve cannot remove the entry between the ContainsKey test and the insert.
            lock (this.pendingStates)
            {
                // leave function if there is no serialization callback to use
                if (this.serializer == null)
                    return false;
                // resolve it directly if it doesn't need to be queued and this is a UI thread invoked action
                if (!activeManager && DisconnectAspect.CheckAccess())
                {
                    // The serializer runs while the lock is held, so other threads calling
                    // QuoteReference wait until it returns.
                    this.pendingStates.Remove(stateType);
                    this.serializer(stateType, syncObjectCache, b);
                    return true;
                }
                // a new resolve is only needed if no state with the same id is pending already
                isNewEntry = !this.pendingStates.ContainsKey(stateType) || !(this.pendingStates[stateType].Id == syncObjectCache);
                // actually insert here
                this.pendingStates[stateType] = new StateEntry(syncObjectCache, b);
                // write only on the UI thread; a pending resolve with the same id picks up the latest state
                if (isNewEntry)
                    TreeNodeResolverServerLayout.dispatcher.BeginInvoke(this.resolveCallback, System.Windows.Threading.DispatcherPriority.Normal, new object[] { stateType, syncObjectCache });
            }
            return true;
        }
        #endregion Public Methods 

        /// <summary>
        /// Runs on the UI thread via BeginInvoke. Serializes only if the pending entry still
        /// carries the queued id; if a later QuoteReference with a different id replaced it, that
        /// call queued its own resolve, so this one does nothing and the later one writes the
        /// newest state.
        /// </summary>
        private void ResolvePendingState(object stateTypeObject, object idObject)
        {
            System.Type stateType = stateTypeObject as System.Type;
            // The boxed id comes back from the dispatcher argument array. A non-int value gives
            // null, and then nothing is resolved.
            int? id = idObject as int?;
            StateEntry entry;
            lock (this.pendingStates)
            {
                // The TryGetValue call must come first so entry is assigned before its Id is read.
                // A missing entry means another resolve or Dispose already handled this type.
                if (this.pendingStates.TryGetValue(stateType, out entry) && id.HasValue && entry != null && (id.Value == entry.Id))
                {
                    // remove pending entry because we're done resolving it now
                    this.pendingStates.Remove(stateType);
                    // After Dispose the serializer is null, so a resolve that was queued before
                    // disposal ends here without writing.
                    if (this.serializer != null)
                        this.serializer(stateType, entry.Id, entry.State);
                }
            }
        }

        #region Destructors (1) 

        /// <summary>
        /// Releases all pending state objects and callbacks.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer here, so this call only matters for derived types.
            System.GC.SuppressFinalize(this);
        }
        #endregion Destructors 

        /// <summary>
        /// Disposal target for this instance. Cleans all collections, loses any pending serialization callbacks (unresolved state objects)
        /// and sets the disposed flag.
        /// </summary>
        /// <param name="disposing">disposing</param>
        private void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                // The same lock as the writers uses, so a QuoteReference already running finishes
                // before the callbacks are cleared, and a later one sees the null serializer and
                // returns false.
                lock (this.pendingStates)
                {
                    // release last references
                    this.resolveCallback = null;
                    this.serializer = null;
                    // no more active serializations also, throw away unresolved objects
                    this.pendingStates.Clear();
                }
                // Set after the lock is released. Each Dispose call only clears references, so
                // running it twice does no harm.
                this.disposed = true;
            }
        }
    }
}
