namespace Project
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    using Utils;

    public abstract class MenuLayout : TextFileInvoker, IDisposable
    {
        /// <summary>
        /// Used for creating sub-contextual logs.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("CommsChannelBase", true);

        private ConditionStream commsChannelState;

        /// <summary>
        /// Flag that indicates whether data reception is synchronous or asynchronous.
        /// </summary>
        private readonly bool asynchronous;

        /// <summary>
        /// Wraps the others interface allowing the use of synchronisation constructs.
        /// </summary>
        private readonly ViewHelperPaneSite threadWrapper;

        /// <summary>
        /// Holds the channel that will send and receive data.
        /// </summary>
        private readonly string channel;

        /// <summary>
        /// Object used for locking.
        /// </summary>
        private readonly object instance = new object();

        #region Constructors and Destructor

        protected MenuLayout(string channel, bool asynchronous)
        {
            this.channel = channel;
            this.asynchronous = asynchronous;
            if (this.asynchronous)
            {
                // The worker exists only for asynchronous channels. Every use checks the flag
                // first, because otherwise this field stays null.
                this.threadWrapper = new ViewHelperPaneSite(
                    this.channel, 
                    trace, 
                    ThreadPriority.Normal);
            }
        }

        ~MenuLayout()
        {
            // Runs the same clean-up, including the log entry, on the finalizer thread.
            this.Dispose();
        }

        #endregion

        /// <summary>
        /// Event indicating that the client has requested the object to enter its data
        /// </summary>
        public event EventHandler idInstance;

        /// <summary>
        /// Event indicating that the comms channel state has changed
        /// </summary>
        public event EventHandler userDataAvailable;

        public abstract void FindDockingPane(EventArgs args);

        public ConditionStream CleanTextFile
        {
            get
            {
                lock (this.instance)
                {
                    return this.commsChannelState;
                }
            }

            set
            {
                // this can be called from another thread so we need to protect access to 
                // _channelState with a lock and only fire event if there is a state change
                lock (this.instance)
                {
                    // Setting the current state again returns here, so subscribers hear only
                    // actual changes.
                    if (value == this.commsChannelState)
                    {
                        // Don't fire an event if there is no state change
                        return;
                    }

                    // The event is raised only after the lock is released, so subscribers never
                    // run while holding it. A handler receives the value that was set, which
                    // another thread may already have replaced.
                    this.commsChannelState = value;
                }

                // fire an event indicating the comms channel state has changed
                this.UncheckAddin(value);
            }
        }

        /// <summary>
        /// Requests the object to enter its data.
        /// </summary>
        /// <param name="args">Arguments passed on to the subscribers</param>
        /// <remarks>When the channel is asynchronous the request is raised on the worker thread.</remarks>
        public void UnregisterProcess(EventArgs args)
        {
            if (this.asynchronous)
            {
                // The lambda captures args. Subscribers run later on the worker thread, so this
                // call can return before they have run.
                this.threadWrapper.OrderDisk(() => this.ToggleConnection(args));
            }
            else
            {
                this.ToggleConnection(args);
            }
        }

        public string Exit
        {
            get
            {
                return this.channel;
            }
        }

        /// <summary>
        /// Raises the request to enter data.
        /// </summary>
        private void ToggleConnection(EventArgs args)
        {
            // Copying the delegate first means an unsubscribe on another thread between the null
            // check and the call cannot cause a null reference.
            EventHandler handler = this.idInstance;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void UncheckAddin(ConditionStream state)
        {
            trace.TraceEvent(
                TraceEventType.Information, 
                0, 
                "OnCommsStateChange called for channel {0} with state {1}", 
                this.channel, 
                state);

            // Copied to a local for the same reason as in ToggleConnection.
            EventHandler handler = this.userDataAvailable;
            if (handler != null)
            {
                handler(this, new PackageInfo { ChannelState = state });
            }
        }

        #region Methods
        #region Overrides of Object

        /// <summary>
        /// Stringizes the current instance.
        /// </summary>
        /// <returns>A string representation of the current instance.</returns>
        public override string ToString()
        {
            // For channel "COM1" asynchronous, this gives "COM1  Async" followed directly by the
            // state, read under the lock.
            return this.Exit + "  " + (this.asynchronous ? "Async" : "") + this.CleanTextFile;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Calling IDisposable.Dispose() for {0}", this.ToString());
            if (this.asynchronous)
            {
                // Guarded like the constructor, since a synchronous channel never created a
                // worker.
                this.threadWrapper.Dispose();
            }

            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
