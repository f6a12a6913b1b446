/*
 * Records that a receive-channel error report arrived for the parent routing device and raises
 * StatusChanged for each report. UpdateStatus logs the report at verbose level, sets
 * HasReceivedStatus and fires the event. The report's contents are only logged and never stored.
 * InvalidateStatus clears the flag so that a later report sets it again. ValidateStatus only
 * increments a query-attempt counter and sends nothing to the device.
 */
using System;
using System.Diagnostics;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Routing
{
    public class DeviceRxChannelRxErrorHandler : IDeviceStatusHandler, IDisposable
    {
        #region Private Properties

        private readonly RoutingDevice m_parentDevice;
        private readonly TraceSource m_traceSource;


        #endregion

        #region Properties

        private RoutingDevice ParentDevice
        {
            get { return this.m_parentDevice; }
        }

        private TraceSource TraceSource
        {
            get { return this.m_traceSource; }
        }

        /// <summary>
        /// Counts ValidateStatus calls, and nothing in this class resets or reads it.
        /// </summary>
        private Int32 m_statusQueryAttempts;
        public Int32 StatusQueryAttempts
        {
            get { return this.m_statusQueryAttempts; }
            private set
            { this.m_statusQueryAttempts = value; }
        }

        private Boolean m_hasReceivedStatus;
        public Boolean HasReceivedStatus
        {
            get { return this.m_hasReceivedStatus; }
            private set
            {

                this.m_hasReceivedStatus = value;
            }
        }

        #endregion

        #region Events

        public event EventHandler StatusChanged;

        #endregion

        #region Ctor

        internal DeviceRxChannelRxErrorHandler(RoutingDevice device, TraceSource logger)
        {
            this.m_parentDevice = device;
            this.m_traceSource = logger;
        }

        #endregion

        #region Public Methods

        internal void UpdateStatus(RxChannelRxErrorMessage rxChannelErrors)
        {
            #region Log out if necessary

            // The switch is checked first so the report's Description text is built only when
            // verbose tracing is on. A null description is logged as an empty string.
            if (this.TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                this.TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"DeviceRxChannelRxErrorHandler UpdateStatus for {this.ParentDevice}");
                this.TraceSource.TraceEvent(TraceEventType.Verbose, 0, rxChannelErrors.Description() ?? String.Empty);
            }

            #endregion

            // The flag is set before the event is raised, so handlers see HasReceivedStatus as
            // true.
            HasReceivedStatus = true;

            // The event fires on every report, even when HasReceivedStatus was already true.
            this.OnStatusChanged();
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual void OnStatusChanged()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Protected Methods




        public void InvalidateStatus()
        {
            this.HasReceivedStatus = false;
        }

        public void ValidateStatus()
        {
            this.StatusQueryAttempts++;
        }

        #region IDispose

        /// <summary>
        /// The class holds no resources of its own, so disposing does nothing.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

    }
}
