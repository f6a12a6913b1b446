/*
 * Forwards MADI signal-lock status updates from a hardware handler to the registered port whose
 * LockStatusIndex matches, by setting that port's LockStatus. Wiring waits until registration in
 * the registry has closed. The listener then asks the hardware handler to re-announce all statuses
 * so each port starts with a current value instead of waiting for its next change.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Reports MADI signal lock status to all <see cref="MadiPortDriver"/>s that subscribe to a particular signal lock status update.
    /// </summary>
    public sealed class MadiPortsSignalLockStatusListener
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MadiPortsSignalLockStatusListener()
        {
            madiPortDriversRegistry = MadiPortRangeDriversRegistry.Instance;
            madiPortDriversRegistry.AddRegistrationClosedHandlerOrCall(HandleRegistrationClosed);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BulkIO.MadiPortsSignalLockStatusListener");
        private readonly MadiPortRangeDriversRegistry madiPortDriversRegistry;
        private readonly HardwareRangeSignalLockUpdateHandler signalLockUpdateHandler = new HardwareRangeSignalLockUpdateHandler();

        [NotNull]
        public HardwareRangeSignalLockUpdateHandler SignalLockUpdateHandler
        {
            get
            {
                return signalLockUpdateHandler;
            }
        }

        private void HandleRegistrationClosed([NotNull] object sender, [NotNull] EventArgs e)
        {
            madiPortDriversRegistry.RemoveRegistrationClosedHandler(HandleRegistrationClosed);
            // The subscription must come before the re-announce; in the reverse order the
            // re-announced statuses would fire with no handler attached and ports would keep stale
            // lock states.
            SignalLockUpdateHandler.SignalLockStatusChanged += HandleSignalLockStatusChanged;
            SignalLockUpdateHandler.ReAnnounceAllSignalLockStatuses(default(RedundancyRank));
        }

        private void HandleSignalLockStatusChanged([NotNull] object sender, [NotNull] SignalLockEventArgs e)
        {
            trace.TraceInformation("Got lock status={0} on {1}", e.Status, e.Index);

            // The lookup searches the ports of every registered driver in turn; an index that
            // matches no port is logged as a warning and ignored.
            var probableMadiPort = madiPortDriversRegistry.FindMadiPortByLockStatusIndex(e.Index);
            if (probableMadiPort == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Got lock status={0} on invalid index {1}", e.Status, e.Index);
                return;
            }

            probableMadiPort.LockStatus = e.Status;
        }
    }
}
