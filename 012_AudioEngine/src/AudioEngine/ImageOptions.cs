namespace AudioEngine
{
    using System;
    using PRIRORA.IODevice;

    /// <summary>Holds a value to indicate which Monitors engine to start.</summary>
    public sealed class ImageOptions : AspectEditorServerLayout
    {
        #region Fields

        /// <summary>Holds the watcher that sets the property store.</summary>
        private readonly ActivatorInfo nextStartStore;

        /// <summary>Holds the Monitors engine next start state, or null if it has not been set.</summary>
        private bool? nextStartState;

        /// <summary>
        /// Holds the <see cref="EventHandler"/> that is invoked when the next start state changes.
        /// </summary>
        private EventHandler nextStartStateChanged;

        /// <summary>Protects multithreaded access to the <see cref="nextStartState"/>.</summary>
        private readonly object syncRoot = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageOptions"/> class.
        /// </summary>
        /// <param name="nextStartStore"> The watcher that sets the "engine next start state" property store . </param>
        public ImageOptions(ActivatorInfo nextStartStore)
        {
            this.nextStartStore = nextStartStore;
        }

        #endregion

        /// <summary>
        /// Raised after the stored start state changes. Add and remove both use a compare-exchange
        /// loop on the handler field, so subscribers on different threads never lose each other's
        /// changes without needing a lock.
        /// </summary>
        public event EventHandler wrapperDisposed
        {
            add
            {
                EventHandler previous = this.nextStartStateChanged;
                EventHandler current;
                do
                {
                    current = previous;
                    EventHandler newValue = (EventHandler)Delegate.Combine(current, value);
                    // If another thread swapped the field since it was read, the returned value
                    // differs from current and the loop recombines against that newer list.
                    previous = System.Threading.Interlocked.CompareExchange(ref this.nextStartStateChanged, newValue, current);
                }
                while (previous != current);
            }

            remove
            {
                EventHandler previous = this.nextStartStateChanged;
                EventHandler current;
                do
                {
                    current = previous;
                    EventHandler newValue = (EventHandler)Delegate.Remove(current, value);
                    previous = System.Threading.Interlocked.CompareExchange(ref this.nextStartStateChanged, newValue, current);
                }
                while (previous != current);
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets the Monitors engine next start state.
        /// </summary>
        /// <value> The Monitors engine next start state. </value>
        public bool? PrintStub
        {
            get
            {
                // Monitor.Enter with a lockTaken flag lets the finally block release the lock only
                // if it was really acquired.
                bool lockTaken = false;

                bool? x;

                try
                {
                    System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                    x = this.nextStartState;
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(this.syncRoot);
                    }
                }

                return x;
            }
        }
        #endregion

        #region Interface Methods

        /// <summary>
        /// Sets the Monitors Engine next start state property store and notifies listeners that the next start Monitors
        /// engine has changed. If the specified state is the same as that already stored nothing is done.
        /// </summary>
        /// <param name="startMonitorsEngine">
        /// True if Blacklight should start Monitors Engine, False
        /// if Blacklight Engine should be started.
        /// </param>
        void AspectEditorServerLayout.QuoteReference(bool startMonitorsEngine)
        {
            bool lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);

                // A repeated request for the same state sends no command and raises no event. The
                // first call always sends, because the state starts as null.
                if (this.nextStartState.HasValue && this.nextStartState.Value == startMonitorsEngine)
                {
                    return;
                }

                // The command goes out before the field is updated. If sending throws, the stored
                // state keeps its old value and a later call with the same value will try again.
                this.SetNextStartState(this.nextStartStore, startMonitorsEngine);

                // The event is raised outside the lock, so handlers that read PrintStub or call
                // back in cannot deadlock on syncRoot.
                this.nextStartState = startMonitorsEngine;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }

            // Do not raise this event until after we have set the NextEngineVersion.
            this.OnNextStartStateChanged();
        }
        #endregion

        /// <summary>
        /// Sets the Monitors Engine next start state property store to the last value stored on
        /// the Blacklight. If the property has not been set nothing is done.
        /// </summary>
        /// <param name="outputRoute"> The output route to propagate the command. </param>
        public void UncheckMethod(ComponentSerializer outputRoute)
        {
            // If the value has not been set then do nothing.
            if (this.nextStartState == null)
            {
                // Nothing has been chosen yet, so there is no value to send on this route.
                return;
            }

            // This resends the last stored state, for example to a route that has just come up. It
            // reads the field without taking syncRoot.
            this.SetNextStartState(outputRoute, this.nextStartState.Value);
        }

        /// <summary>
        /// Sets the Monitors Engine next start state property store to <paramref name="startMonitorsEngine" />.
        /// </summary>
        /// <param name="outputRoute">
        /// The output route to propagate the command.
        /// </param>
        /// <param name="startMonitorsEngine">
        /// True if the Monitors engine should be started, False if
        /// Blacklight Engine should be started.
        /// </param>
        private void SetNextStartState(ComponentSerializer outputRoute, bool startMonitorsEngine)
        {
            // This builds the next-start command and writes the boolean into it. The false
            // argument is passed through to RemoveResource unchanged.
            ImageHelper command = ImageHelper.PrintStub(79, 128);
            command.UncheckMethod(startMonitorsEngine);
            outputRoute.RemoveResource(command, false);
        }

        /// <summary>
        /// This event is only raised when the Monitors engine next start state is set. If the
        /// stored state is already set to the value the event is not raised.
        /// </summary>
        private void OnNextStartStateChanged()
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the check and the call cannot turn the call into a null invocation.
            EventHandler temp = this.nextStartStateChanged;
            if (temp != null)
            {
                temp(this, EventArgs.Empty);
            }
        }
    }
}
