/*
 * Records that a receive-flow error change notice arrived for the parent routing device and raises
 * StatusChanged each time one does. UpdateStatus takes no payload: it writes a verbose trace line,
 * sets HasReceivedStatus and fires the event. InvalidateStatus clears the flag so a later notice
 * sets it again. ValidateStatus only increments the query-attempt counter.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Routing
{
    public class DeviceRxFlowErrorChangeHandler : IDeviceStatusHandler, IDisposable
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

        internal DeviceRxFlowErrorChangeHandler(RoutingDevice device, TraceSource logger)
        {
            this.m_parentDevice = device;
            this.m_traceSource = logger;
        }

        #endregion

        #region Public Methods

        internal void UpdateStatus()
        {
            #region Log out if necessary

            // No switch check comes first here, so the interpolated message is always built, while
            // TraceEvent itself drops it unless verbose tracing is enabled.
            this.TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"DeviceRxFlowErrorChangeHandler UpdateStatus for {this.ParentDevice}");

            #endregion

            // The flag is set before the event is raised, so handlers see HasReceivedStatus as
            // true.
            HasReceivedStatus = true;

            // The event fires on every notice, even when HasReceivedStatus was already true.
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
