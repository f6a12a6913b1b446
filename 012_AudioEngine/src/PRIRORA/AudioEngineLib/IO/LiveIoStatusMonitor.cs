using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// The live console's I/O status as the DSPs know it. No file shows the messages that carry
    /// that status, so it asks the DSPs for nothing and reads nothing; it traces when the status is
    /// lost because no DSP is connected.
    /// </summary>
    public sealed class LiveIoStatusMonitor
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveIoStatusMonitor");

        internal LiveIoStatusMonitor(DspConnections dspConnections)
        {
            PriroraAssert.Assert(dspConnections != null, "dspConnections != null");
        }

        internal void OnAllDspsDisconnected()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "No DSP connected: live I/O status not known");
        }
    }
}
