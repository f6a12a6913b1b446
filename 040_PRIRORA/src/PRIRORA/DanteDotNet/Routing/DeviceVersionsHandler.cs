namespace PRIRORA.DanteDotNet.Routing
{
    #region Using Directives

    using SolteRen.ConMon;
    using System.Diagnostics;

    #endregion

    /// <summary>
    ///     Contains functionality to read and update the device and firmware versions of a <see cref="RoutingDevice" />.
    /// </summary>
    public sealed class DeviceVersionsHandler : TimeoutRetryDeviceStatusHandler
    {
        #region Fields

        /// <summary>
        ///     Device to communicate with.
        /// </summary>
        private readonly RoutingDevice device;

        /// <summary>
        ///     Used to save the status information returned from the device.
        /// </summary>
        private DeviceVersionsStatus latestStatus;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceVersionsHandler" /> class for the specified device.
        /// </summary>
        /// <param name="device">Device used for query/reply.</param>
        /// <param name="traceSource">The TraceSource used to log messages.</param>
        internal DeviceVersionsHandler(RoutingDevice device, TraceSource traceSource)
            : base(traceSource)
        {
            this.device = device;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     The most recent status information returned from the device.
        /// </summary>
        public DeviceVersionsStatus LatestStatus
        {
            get
            {
                return this.latestStatus;
            }

            private set
            {
                // No change
                if (ReferenceEquals(value, this.latestStatus))
                {
                    return;
                }

                // Same as current value.
                if (value != null && value.Equals(this.latestStatus))
                {
                    return;
                }

                // Record new value and raise event.
                this.latestStatus = value;
                // The field is assigned before the event so handlers read the new value.
                this.OnStatusChanged();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Reset the the internal status.  Called when the parent device goes offline.
        /// </summary>
        protected override void ResetStatus()
        {
            // Goes through the setter, so going offline raises a change event only if a status was
            // held.
            this.LatestStatus = null;
        }

        /// <summary>
        ///     Send the message to request a status update.
        /// </summary>
        protected override void RequestStatusUpdate()
        {
            this.device.SendControlMessage(
                VersionsQueryMessageFactory.BuildMessage(this.device.Names.Name),
                "RequestStatusUpdate");
        }

        /// <summary>
        /// Update status, raise StatusChanged events.
        /// </summary>
        /// <param name="latestStatus">Contains the status update from device.</param>
        internal void FormatStream(DeviceVersionsStatus latestStatus)
        {
            // The change event, if any, fires inside this setter before the update-received
            // notification below.
            this.LatestStatus = latestStatus;
            // call after LatestStatus which will update cache first and then notify incase 
            // a presetation layer is still using the cache during notification
            this.OnStatusUpdateReceived();
        }

        #endregion
    }
}
