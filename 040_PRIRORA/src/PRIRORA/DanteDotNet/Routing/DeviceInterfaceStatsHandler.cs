/*
 * Records whether an interface-stats report has arrived for a device and counts query attempts,
 * but keeps none of the report's content. FormatStream logs the report at Verbose level, marks it
 * received and raises StatusChanged on every call, repeated content included. InvalidateStatus
 * clears only the received flag. ValidateStatus only increments the attempt counter, which nothing
 * here ever resets.
 */
using System;
using System.Diagnostics;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Routing
{
    public class DeviceInterfaceStatsHandler : IDeviceStatusHandler, IDisposable
    {
        private readonly RoutingDevice device;
        private readonly TraceSource traceSource;

        internal DeviceInterfaceStatsHandler(RoutingDevice device, TraceSource traceSource)
        {
            this.device = device;
            this.traceSource = traceSource;
        }

        private RoutingDevice ParentDevice => device;
        private TraceSource TraceSource => traceSource;

        private int  statusQueryAttempts;
        private bool hasReceivedStatus;

        public int  StatusQueryAttempts { get => statusQueryAttempts; private set => statusQueryAttempts = value; }
        public bool HasReceivedStatus   { get => hasReceivedStatus;  private set => hasReceivedStatus = value; }

        public event EventHandler StatusChanged;

        internal void FormatStream(IfStatsStatus status)
        {
            // The switch is checked first so Description() and the string formatting only run when
            // Verbose tracing is enabled.
            if (TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, $@"DeviceInterfaceStatsHandler UpdateStatus for {ParentDevice}");
                // A null description is logged as an empty string instead of being passed to
                // TraceEvent.
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, status.Description() ?? "");
            }

            HasReceivedStatus = true;
            OnStatusChanged();
        }

        protected virtual void OnStatusChanged() => StatusChanged?.Invoke(this, EventArgs.Empty);

        public void InvalidateStatus()
        {
            // This neither resets StatusQueryAttempts nor raises StatusChanged.
            HasReceivedStatus = false;
        }

        public void ValidateStatus()
        {
            var attempts = StatusQueryAttempts;
            // Each call adds one: after three calls, StatusQueryAttempts reads 3.
            StatusQueryAttempts = attempts + 1;
        }

        public void Dispose()
        {
        }
    }
}
