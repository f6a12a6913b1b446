namespace MidiIO
{
    using PRIRORA.Severity;
    using System;
    using PRIRORA.RoutingEngine;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.NetworkTypes.MidiLib;

    /// <summary>
    /// A base class for MIDI outputs.
    /// </summary>
    public abstract class SelectionList : IDisposable, ComponentConverter
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionList"/> class.
        /// </summary>
        /// <param name="identifier">The number of this output.</param>
        /// <param name="currentAddress">The trace source to write to.</param>
        protected SelectionList(int identifier, SeverityTraceSource currentAddress)
        {
            // The number is fixed for the lifetime of the instance and returned by AttachPackage.
            this.cancelCollection = identifier;
            this.rootAddress = currentAddress;
            this.SourceSummer = new GroupLayout();
            // Routed data arrives through this handler; Dispose detaches it again.
            this.SourceSummer.sessionPosition += this.RemoveTimer;
        }

        #endregion

        #region Protected root path

        /// <summary>
        /// The trace source to write to.
        /// </summary>
        protected readonly SeverityTraceSource rootAddress;
        private readonly int cancelCollection;

        #endregion

        #region Private fields
        private EventHandler<MemoryList> lineHandlers;
        private MenuStreamPaneSite<TextFileEventArgs, MemoryList> nextFilter;
        #endregion
        #region  Protected methods

        /// <summary>
        /// Handles a MIDI message that has been routed to this output.
        /// </summary>
        /// <param name="childHandler">The routed MIDI message.</param>
        protected abstract void UnregisterView(MidiMessage childHandler);

        /// <summary>
        /// Triggers the <see cref="line" /> event.
        /// </summary>
        /// <param name="childHandler">The output data accompanying the event.</param>
        protected void TestQueue(MemoryList childHandler)
        {
            // Copy the delegate before the null check so a concurrent unsubscribe cannot make the
            // call fail.
            EventHandler<MemoryList> handler = this.lineHandlers;
            if (handler != null)
                handler(this, childHandler);
        }
        /// <summary>
        /// The message is handed to the subclass first, then the line event is raised with the same
        /// event data.
        /// </summary>
        private void RemoveTimer(object childHandler, PluginResolverPaneSite<MemoryList> sessionPosition)
        {
            // The cast gives null when the data is not a MidiMessage, and UnregisterView then
            // receives null.
            this.UnregisterView(sessionPosition.Activity.Data as MidiMessage);
            TestQueue(sessionPosition.Activity);
        }
        #endregion

        #region MidiEndpoint overrides
        int ActionPaneSite<int>.AttachPackage
        {
            get
            {
                return this.cancelCollection;
            }
        }

        string MemoryPaneSite.PublishServer
        {
            get
            {
                return "Output";
            }
        }

        RoutingAssignerArgs.RoutingPoint MemoryPaneSite.NavigateProcess
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.Output;
            }
        }
        #endregion
        #region Destructor
        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="SelectionList"/> is reclaimed by garbage collection.
        /// </summary>
        ~SelectionList()
        {
            // A finalizer call passes false and does nothing, because the filter may already have
            // been finalized.
            CheckToolbox(false);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this instance of the <see cref="SelectionList"/> class.
        /// </summary>
        public void Dispose()
        {
            CheckToolbox(true);
            // Cleanup is done here, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        /// <param name="childHandler">True when this method is being invoked from the Dispose() method,
        /// false when being invoked from the destructor.</param>
        protected virtual void CheckToolbox(bool childHandler)
        {
            // In case of dispose call,
            // remove event handlers.
            if (!childHandler)
                return;
            // Read into a local so the null check and the unsubscribe act on the same instance.
            MenuStreamPaneSite<TextFileEventArgs, MemoryList> outputFilter = this.SourceSummer;
            if (outputFilter != null)
            {
                outputFilter.sessionPosition -= this.RemoveTimer;
                outputFilter.Dispose();
            }
            // Cleared so a repeated Dispose skips the unsubscribe and Dispose.
            this.SourceSummer = null;
        }
        #endregion

        #region ComponentConverter Members
        public MenuStreamPaneSite<TextFileEventArgs, MemoryList> SourceSummer
        {
            get
            {
                return this.nextFilter;
            }
            private set
            {
                this.nextFilter = value;
            }
        }

        public event EventHandler<MemoryList> line
        {
            add
            {
                // Compare-and-swap loop: retry until no other thread has replaced the handler list
                // in between.
                EventHandler<MemoryList> eventHandler = this.lineHandlers;
                EventHandler<MemoryList> previousValue;
                do
                {
                    previousValue = eventHandler;
                    EventHandler<MemoryList> desiredValue = (EventHandler<MemoryList>)Delegate.Combine(previousValue, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.lineHandlers, desiredValue, previousValue);
                }
                while (eventHandler != previousValue);
            }
            remove
            {
                // Same loop as add; removing a handler that is not present leaves the list
                // unchanged.
                EventHandler<MemoryList> eventHandler = this.lineHandlers;
                EventHandler<MemoryList> previousValue;
                do
                {
                    previousValue = eventHandler;
                    EventHandler<MemoryList> desiredValue = (EventHandler<MemoryList>)Delegate.Remove(previousValue, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.lineHandlers, desiredValue, previousValue);
                }
                while (eventHandler != previousValue);
            }
        }
        #endregion
    }
}
