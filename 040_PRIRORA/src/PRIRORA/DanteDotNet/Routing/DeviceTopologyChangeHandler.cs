namespace PRIRORA.DanteDotNet.Routing
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    ///     Contains functionality to monitor the topology change count of a <see cref="RoutingDevice" />.
    /// </summary>
    public class DeviceTopologyChangeHandler : IDeviceStatusHandler, IDisposable
    {
        #region Fields

        /// <summary>
        ///     The device to monitor.
        /// </summary>
        private readonly RoutingDevice device;

        /// <summary>
        ///     The TraceSource used to log messages.
        /// </summary>
        private readonly System.Diagnostics.TraceSource traceSource;

        /// <summary>
        ///     The private backing field for the StatusQueryAttempts property.
        /// </summary>
        private int statusQueryAttempts;

        /// <summary>
        ///     The private backing field for the HasReceivedStatus property.
        /// </summary>
        private bool hasReceivedStatus;

        /// <summary>
        ///     The event raised when the internal status changes.
        /// </summary>
        private EventHandler statusChanged;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceTopologyChangeHandler"/> class.
        /// </summary>
        /// <param name="device">The device to monitor.</param>
        /// <param name="traceSource">TraceSource to log messages.</param>
        internal DeviceTopologyChangeHandler(RoutingDevice device, System.Diagnostics.TraceSource traceSource)
        {
            this.device = device;
            this.traceSource = traceSource;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the device that this instance is monitoring.
        /// </summary>
        private RoutingDevice ParentDevice
        {
            get
            {
                return this.device;
            }
        }

        /// <summary>
        ///     Gets the TraceSource used to log information.
        /// </summary>
        private System.Diagnostics.TraceSource TraceSource
        {
            get
            {
                return this.traceSource;
            }
        }

        /// <summary>
        ///     Gets the number of times this object has requested device status in a row.
        ///     An object may be required to attempt contact a number of times without
        ///     success before its parent resets it.
        /// </summary>
        public int StatusQueryAttempts
        {
            get
            {
                return this.statusQueryAttempts;
            }

            private set
            {
                this.statusQueryAttempts = value;
            }
        }

        /// <summary>
        ///     Gets whether the device has been updated since last contact.
        /// </summary>
        public bool HasReceivedStatus
        {
            get
            {
                return this.hasReceivedStatus;
            }

            private set
            {
                this.hasReceivedStatus = value;
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        ///     The event raised when the internal status changes.
        /// </summary>
        public event EventHandler StatusChanged
        {
            add
            {
                // Lock-free subscribe: combine with the snapshot and publish only if no other
                // thread replaced the field meanwhile, otherwise retry with the newer value.
                System.EventHandler eventHandler = this.statusChanged;

                System.EventHandler currentEventHandler;
                do
                {
                    currentEventHandler = eventHandler;
                    var newEventHandler = (EventHandler)Delegate.Combine(currentEventHandler, value);
                    // CompareExchange returns the value it found, so equality with the snapshot
                    // means this thread's combined delegate was stored.
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.statusChanged, newEventHandler, currentEventHandler);
                }
                while ((object)eventHandler != (object)currentEventHandler);
            }

            remove
            {
                // Same retry loop as add; removing a handler that is not subscribed leaves the
                // list unchanged and the loop ends after one pass.
                System.EventHandler eventHandler = this.statusChanged;

                System.EventHandler currentEventHandler;
                do
                {
                    // Read the current event handler
                    currentEventHandler = eventHandler;

                    // Create the new handler from the current handler
                    var newEventHandler = (EventHandler)Delegate.Remove(currentEventHandler, value);

                    // A mismatch means another add or remove ran in between; the loop rebuilds
                    // from the value just read so neither change is lost.
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.statusChanged, newEventHandler, currentEventHandler);
                }
                while ((object)eventHandler!= (object)currentEventHandler);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Update status, raise StatusChanged events.
        /// </summary>
        internal void FormatStream()
        {
            this.TraceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                0,
                $"DeviceTopologyChangeHandler UpdateStatus for {this.ParentDevice}");

            // Set before raising the event so handlers already see the status as received.
            this.HasReceivedStatus = true;
            this.OnStatusChanged();
        }

        /// <summary>
        /// The event raised when the internal status changes
        /// </summary>
        protected virtual void OnStatusChanged()
        {
            // The null-conditional call reads the field once, so a handler removed on another
            // thread between check and call cannot cause a null reference.
            this.statusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Declare that the status of this object is invalid. It will not raise a status
        ///     changed event again until it completes another poll.
        /// </summary>
        public void InvalidateStatus()
        {
            // Only clears the flag; the attempt count is kept.
            this.HasReceivedStatus = false;
        }

        /// <summary>
        ///     Validates that the status of the object has changed.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         Records that a status message has been received regardless of whether
        ///         the message changed the status.
        ///     </para>
        /// </remarks>
        public void ValidateStatus()
        {
            // Counts a query attempt; nothing here resets the count to zero, so it only grows for
            // the life of this object.
            this.StatusQueryAttempts++;
        }

        /// <summary>
        ///     Dispose the DeviceTopologyChangeHandler instance.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         Must provide Dispose to support interface. No action is taken.
        ///     </para>
        /// </remarks>
        public void Dispose()
        {
        }

        #endregion
    }
}
