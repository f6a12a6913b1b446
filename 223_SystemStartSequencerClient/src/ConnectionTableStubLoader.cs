/*
 * Receives callbacks from the system start sequencer service over WCF and routes most of them to
 * delegates the creator supplies, so the owner decides how close, begin-close, stack-trace and
 * progress requests are handled. Reply is only traced, a garbage-collection request is handled in
 * place and timed, and local endpoint lists go to the shared NetworkDatabase instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// With UseSynchronizationContext false, WCF runs these callbacks on its own threads rather
    /// than posting them to the creating thread's synchronization context.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class ConnectionTableStubLoader : ISystemStartSequencerCallback
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SystemStartSequencerCallbackHandler", true);
        private readonly Action _closeAction;
        private readonly Action _printStacktraceAction;
        private readonly Action _beginCloseAction;
        private readonly Action<int> _progressAction;


        /// <summary>
        /// Each delegate is invoked without a null check, so all four must be non-null.
        /// </summary>
        public ConnectionTableStubLoader(Action closeAction, Action printStacktraceAction, Action beginCloseAction, Action<int> progressAction)
        {
            _closeAction = closeAction;
            _printStacktraceAction = printStacktraceAction;
            _beginCloseAction = beginCloseAction;
            _progressAction = progressAction;
        }

        #region ISystemStartSequencerCallback Members
        public void Reply(string appName)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Reply: callback from server: {0}.", appName);
        }

        public void Close()
        {
            _closeAction();
        }

        public void PrintStacktraceToLogfile()
        {
            _printStacktraceAction();
        }

        public void BeginClose()
        {
            _beginCloseAction();
        }

        public void ForceGarbageCollection()
        {
            TraceSource.TraceEvent(TraceEventType.Error, 0, "Asked to force garbage collection.");
            var gcStartTime = Environment.TickCount;
            GC.Collect();
            // The second Collect reclaims objects whose finalizers ran during the wait.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            TraceSource.TraceEvent(TraceEventType.Error, 0, "Garbage collection took {0}ms", Environment.TickCount - gcStartTime);
        }

        public void TotalStartupProgress(int progressPercent)
        {
            _progressAction(progressPercent);
        }

        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
        }

        #endregion
    }
}
