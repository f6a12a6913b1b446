/*
 * Handles callbacks from the start-sequencer service by handing each command to a delegate given
 * at construction. Reply only writes the app name to the trace log.
 */
using System;
using System.ServiceModel;
using PRIRORA.SystemStartSequencerService;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// With UseSynchronizationContext false, WCF runs callbacks on pool threads instead of posting
    /// them to the creating thread's context, so a blocked UI thread cannot stall them.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class FunctionDictionaryAspectToken : ISystemStartSequencerCallback
    {
        private readonly Action closeAction;
        private readonly Action printStacktraceAction;
        private readonly Action beginCloseAction;
        readonly static PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("SystemStartSequencerCallbackHandler", true);

        /// <summary>
        /// The delegates are stored without null checks, so a null one throws only when its
        /// callback arrives.
        /// </summary>
        public FunctionDictionaryAspectToken(Action close, Action printStacktrace, Action beginClose)
        {
            this.closeAction = close;
            this.printStacktraceAction = printStacktrace;
            this.beginCloseAction = beginClose;
        }

        public void Reply(string appName)
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Reply: callback from server: {0}.", appName);
        }

        public void Close()
        {
            closeAction();
        }
        public void PrintStacktraceToLogfile()
        {
            this.printStacktraceAction();
        }

        public void BeginClose()
        {
            this.beginCloseAction();
        }
    }
}
