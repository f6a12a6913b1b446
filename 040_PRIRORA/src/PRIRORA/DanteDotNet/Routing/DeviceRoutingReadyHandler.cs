/*
 * Tracks whether the parent routing device reports routing as ready, building on the timeout-retry
 * status handler base. RequestStatusUpdate sends a routing-ready query, built from the device's
 * name, through the parent device. UpdateStatus takes the reply, stores its ready flag and then
 * tells the base that an update arrived.
 */
using SolteRen.ConMon;
using System;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Routing
{
    public sealed class DeviceRoutingReadyHandler : TimeoutRetryDeviceStatusHandler
    {
        #region Private Properties

        private readonly RoutingDevice m_parentDevice;

        #endregion Private Properties

        public bool m_routingIsReady;
        #region Properties

        public bool RoutingIsReady
        {
            get { return this.m_routingIsReady; }
            // The base status-changed notification is raised only when the value differs, so two
            // false assignments in a row notify at most once.
            private set
            {
                if (!value.Equals(this.m_routingIsReady))
                {
                    this.m_routingIsReady = value;
                    base.OnStatusChanged();
                }
            }
        }

        #endregion

        #region Ctor

        internal DeviceRoutingReadyHandler(RoutingDevice device, TraceSource logger)
            : base(logger)
        {
            this.m_parentDevice = device;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Clearing readiness notifies listeners only if the device had been marked ready.
        /// </summary>
        protected override void ResetStatus()
        {
            RoutingIsReady = false;
        }

        protected override void RequestStatusUpdate()
        {
            this.m_parentDevice.SendControlMessage(RoutingReadyQueryMessageFactory.BuildMessage(m_parentDevice.Names.Name), "RequestStatusUpdate");
        }

        #endregion Protected Methods

        #region Public Methods

        internal void UpdateStatus(RoutingReadyStatus routingReadyStatus)
        {
            #region Execute

            // The flag is stored before OnStatusUpdateReceived runs, so any status-changed
            // notification fires before the base learns a reply arrived.
            this.RoutingIsReady = routingReadyStatus.IsReady;

            this.OnStatusUpdateReceived();

            #endregion
        }

        #endregion Public Methods
    }
}
