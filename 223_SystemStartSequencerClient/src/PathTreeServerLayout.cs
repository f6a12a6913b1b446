/*
 * Handles callbacks from the start-sequencer service. Close, BeginClose, stack-trace printing and
 * startup progress are handed to the delegates given to the constructor, Reply is only logged,
 * garbage collection is run and timed here, and local endpoint lists are passed to the
 * NetworkDatabase singleton.
 */
using System;
using PRIRORA.NetworkDatabaseLib;
using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.Severity;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// Callbacks are dispatched on WCF's own threads rather than the synchronization context that
    /// opened the channel, so the delegates may run off the UI thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)] // http://stackoverflow.com/questions/6414799/wcf-callback-thread-pool-exception
    class PathTreeServerLayout : ISystemStartSequencerCallback
    {
        readonly Action closeAction;
        readonly Action printStacktraceAction;
        readonly Action beginCloseAction;
        readonly Action<int> progressAction;
        /// <summary>
        /// Delegates are not null-checked; a null one throws only when its callback arrives.
        /// </summary>
        public PathTreeServerLayout(Action close, Action printStacktrace, Action beginClose, Action<int> totalStartupProgress)
        {
            this.closeAction = close;
            this.printStacktraceAction = printStacktrace;
            this.beginCloseAction = beginClose;
            this.progressAction = totalStartupProgress;
        }

        static readonly SeverityTraceSource logger = new SeverityTraceSource("SystemStartSequencerCallbackHandler", true);

        public void Reply(string appName)
        {
            logger.TraceEvent(TraceEventType.Information, 0, "Reply: callback from server: {0}.", appName);
        }

        public void Close()
        {
            closeAction();
        }

        public void PrintStacktraceToLogfile()
        {
            printStacktraceAction.Invoke();
        }

        public void BeginClose()
        {
            beginCloseAction();
        }

        public void ForceGarbageCollection()
        {
            logger.TraceEvent(TraceEventType.Error, 0, "Asked to force garbage collection.");
            int beforeCollection = System.Environment.TickCount;
            GC.Collect();
            // Waiting for finalizers and then collecting again also reclaims objects released by
            // those finalizers.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            logger.TraceEvent(TraceEventType.Error, 0, "Garbage collection took {0}ms", System.Environment.TickCount - beforeCollection);
        }

        public void TotalStartupProgress(int progressPercent)
        {
            // The percentage is forwarded unchanged, with no range check.
            this.progressAction(progressPercent);
        }

        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
        }
    }
}
