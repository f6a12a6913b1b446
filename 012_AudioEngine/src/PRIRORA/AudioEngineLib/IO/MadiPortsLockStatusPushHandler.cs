/*
 * Receives MADI lock status messages that the constructor hands to OnLockStatusReceived under code
 * 64. Each connector's state is forwarded, with its index and the sending DSP's rank, to an
 * attached HardwareRangeSignalLockUpdateHandler. The status count given at construction is copied
 * onto that handler when it is attached. Until then, statuses are traced but go nowhere.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using DspConnections = PRIRORA.AudioEngineLib.DspConnections;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// Class which handles pushed messages containing MADI port lock status control messages
    /// </summary>
    public sealed class MadiPortsLockStatusPushHandler
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "MadiPortsLockStatusPushHandler", SourceLevels.Information);

        private readonly int m_statusCount;
        private HardwareRangeSignalLockUpdateHandler m_hardwareRangeSignalLockUpdateHandler;

        internal MadiPortsLockStatusPushHandler(DspConnections connections, int statusCount)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "Constructing MadiPortsLockStatusPushHandler");

            PriroraAssert.Assert(connections != null, "connections != null");

            m_statusCount = statusCount;

            connections.ShowBitmap(64, OnLockStatusReceived);
        }

        /// <summary>
        /// Gets or sets the UpdateHandler object
        /// </summary>
        public HardwareRangeSignalLockUpdateHandler HardwareRangeSignalLockUpdateHandler
        {
            get => m_hardwareRangeSignalLockUpdateHandler;
            // Asserts a non-null value and that no handler is set yet, so the handler can be
            // attached only once.
            set
            {
                PriroraAssert.Assert(value != null, "value != null");
                PriroraAssert.Assert(m_hardwareRangeSignalLockUpdateHandler == null, "m_hardwareRangeSignalLockUpdateHandler == null");
                
                m_hardwareRangeSignalLockUpdateHandler = value;
                m_hardwareRangeSignalLockUpdateHandler.StatusCount = m_statusCount;
            }
        }

        private void OnLockStatusReceived(global::AudioEngine.ConnectionConverter message)
        {
            // A connector count comes first, then one state per connector; a count of 0 forwards
            // nothing.
            int numMads = message.BatchBuildGroup();
            for (int i = 0; i < numMads; i++)
            {
                var state = message.SearchPath();
                // The rank comes from the message source, so it is the same for every connector in
                // one message.
                var rank = message.CloseBookmark.DspRedundancyRank;
                s_trace.TraceEvent(TraceEventType.Information, 0,
                    $"Received MADI lock status for connector {i} of DSP rank {rank}: {state}");

                // If no handler has been assigned yet, the status is not passed on.
                HardwareRangeSignalLockUpdateHandler?.ProcessStatusReportedByHardware(i, state, rank);
            }
        }
    }
}
