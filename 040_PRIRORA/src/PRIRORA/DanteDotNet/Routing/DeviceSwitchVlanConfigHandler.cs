namespace PRIRORA.DanteDotNet.Routing
{
    #region Using Directives

    using System;
    using System.Linq;
    using SolteRen.ConMon;

    #endregion

    /// <summary>
    ///     Contains functionality to read and update the switch and VLAN configuration of a <see cref="RoutingDevice" />.
    /// </summary>
    public sealed class DeviceSwitchVlanConfigHandler : TimeoutRetryDeviceStatusHandler
    {
        #region Fields

        /// <summary>
        ///     Device to communicate with.
        /// </summary>
        private readonly RoutingDevice device;

        /// <summary>
        ///     Array of supported switch/VLAN configurations. Null if unknown.
        /// </summary>
        private SwitchVlanConfig[] supportedConfigs;

        /// <summary>
        ///     The currently applied switch/VLAN configuration. Null if unknown.
        /// </summary>
        private SwitchVlanConfig currentConfig;

        /// <summary>
        ///     The switch/VLAN configuration that will be applied on device reboot. Null if unknown.
        /// </summary>
        private SwitchVlanConfig rebootConfig;

        /// <summary>
        ///     A mutual-exclusion object used to lock access to fields sent from the service thread.
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceSwitchVlanConfigHandler" /> class for the specified device.
        /// </summary>
        /// <param name="device">Device used to receive/send messages.</param>
        /// <param name="traceSource">The TraceSource used to log messages.</param>
        internal DeviceSwitchVlanConfigHandler(RoutingDevice device, System.Diagnostics.TraceSource traceSource)
            : base(traceSource)
        {
            this.device = device;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     The switch/VLAN configurations supported by the device. Null if not supported.
        /// </summary>
        public SwitchVlanConfig[] SupportedSwitchVlanConfigs
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Returns a copy so callers cannot change the cached array; null stays null so
                    // callers can tell an unknown list from an empty one.
                    return this.supportedConfigs != null ? (SwitchVlanConfig[])this.supportedConfigs.Clone() : null;
                }
            }
        }

        /// <summary>
        ///     The switch/VLAN configuration currently in use on the device. Null if not supported.
        /// </summary>
        public SwitchVlanConfig CurrentSwitchVlanConfig
        {
            get
            {
                // Read without the lock, unlike the supported list; the reference is replaced as a
                // whole, so a reader sees either the old or the new value.
                return this.currentConfig;
            }

            private set
            {
                this.currentConfig = value;
            }
        }

        /// <summary>
        ///     The switch/VLAN configuration that will be in use on the device on the next reboot. Null if not supported.
        /// </summary>
        public SwitchVlanConfig SwitchVlanConfigOnReboot
        {
            get
            {
                return this.rebootConfig;
            }

            private set
            {
                this.rebootConfig = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Send a command to change the switch/VLAN configuration used by the device.
        /// </summary>
        /// <param name="switchVlanId">The switch/VLAN configuration identifier.</param>
        public void RequestSetSwitchVlanConfig(SwitchVlanId switchVlanId)
        {
            this.TraceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "Sending request to change switch/VLAN configuration of {0} to {1}.",
                this.device,
                switchVlanId);

            // Only sends the request; the stored configurations change only when the device
            // replies through FormatStream.
            this.device.SendControlMessage(
                SwitchVlanControlMessageFactory.BuildControlMessage(this.device.Names.Name, switchVlanId),
                "RequestSetSwitchVlanConfig");
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Reset the the internal status.  Called when the parent device goes offline.
        /// </summary>
        protected override void ResetStatus()
        {
            lock (this.syncRoot)
            {
                this.supportedConfigs = null;
                // Cleared under the same lock as the supported list, so a reader holding the lock
                // never sees a current value that is not in the supported list.
                this.CurrentSwitchVlanConfig = null;
                this.SwitchVlanConfigOnReboot = null;
            }
        }

        /// <summary>
        ///     Send the message to request a status update.
        /// </summary>
        protected override void RequestStatusUpdate()
        {
            this.device.SendControlMessage(
                SwitchVlanControlMessageFactory.BuildQueryMessage(this.device.Names.Name),
                "RequestStatusUpdate");
        }

        /// <summary>
        /// Update status, raise StatusChanged events.
        /// </summary>
        /// <param name="switchVlanConfigs">Contains the status update from device.</param>
        /// <param name="currentId">Contains the currentId</param>
        /// <param name="rebootId">Contains the rebootId</param>
        internal void FormatStream(
            SwitchVlanConfig[] switchVlanConfigs,
            SwitchVlanId currentId,
            SwitchVlanId rebootId)
        {
            lock (this.syncRoot)
            {
                // The array is stored as received, so later changes to it by the sender show
                // through the getter's copies.
                this.supportedConfigs = switchVlanConfigs;

                if (switchVlanConfigs == null)
                {
                    // A null list means nothing is supported, so both configurations become
                    // unknown as well.
                    this.CurrentSwitchVlanConfig = this.SwitchVlanConfigOnReboot = null;
                }
                else
                {
                    // An identifier missing from the list gives null here, the same as unknown,
                    // rather than an error.
                    this.CurrentSwitchVlanConfig =
                        this.supportedConfigs.FirstOrDefault(cfg => cfg.Id == currentId);
                    this.SwitchVlanConfigOnReboot =
                        this.supportedConfigs.FirstOrDefault(cfg => cfg.Id == rebootId);
                }
            }

            // Both events are raised outside the lock so handlers that read the properties cannot
            // deadlock; the change event is raised on every update, even if nothing differs.
            this.OnStatusChanged();
            this.OnStatusUpdateReceived();
        }

        #endregion
    }
}
