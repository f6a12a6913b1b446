using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioServer
{
    /// <summary>
    /// Dummy implementation of <see cref="ISendsToConnections"/>
    /// </summary>
    /// <remarks>
    /// For whenever we need a <see cref="ISendsToConnections"/> but we don't want to actually send to DSP.
    /// </remarks>
    internal class WindowEventArgs : ISendsToConnections
    {
        public WindowEventArgs()
        {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DummyDspConnection");
        private static readonly WindowEventArgs instance = new WindowEventArgs();

        public static WindowEventArgs RebuildBookmark
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Any send through this object is reported as an error and fails an assertion; it exists
        /// only as a placeholder connection.
        /// </summary>
        void ISendsToConnections.SendMessage(TxMessage message, bool flag)
        {
            trace.TraceEvent(TraceEventType.Error, 0, "DummyDspConnection cannot send messages to DSP.");
            PriroraAssert.Assert(false);
        }
    }
}
