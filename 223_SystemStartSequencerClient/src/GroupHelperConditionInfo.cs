using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;

namespace SystemStartSequencerClient
{
    // Sets UseSynchronizationContext to false because otherwise this will block the main thread
    // it tries to invoke a method on. Why would a method on one thread block another? Because
    // it gets its information from the same remote service and may block itself. Thus, all the calls
    // go into a queue handled by the synchronization context. By setting UseSynchronization context
    // the method will execute on a different thread.
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class GroupHelperConditionInfo : ISystemStartSequencerCallback
    {
        /// <summary>
        /// Static so all callback instances share one trace source name.
        /// </summary>
        private static readonly SeverityTraceSource severity = new SeverityTraceSource("SystemStartSequencerCallbackHandler");
        private readonly Action close;
        private readonly Action printStacktrace;
        private readonly Action beginClose;
        private readonly Action<int> totalStartupProgress;

        /// <summary>
        /// The handlers are stored as given and invoked without a null check, so a null handler
        /// throws when its notification arrives.
        /// </summary>
        public GroupHelperConditionInfo(Action close, Action printStacktrace, Action beginClose, Action<int> totalStartupProgress)
        {
            this.close = close;
            this.printStacktrace = printStacktrace;
            this.beginClose = beginClose;
            this.totalStartupProgress = totalStartupProgress;
        }

        public void Reply(string appName)
        {
            severity.TraceEvent(TraceEventType.Information, 0, "Reply: callback from server: {0}.", appName);
        }

        public void Close()
        {
            close();
        }

        public void PrintStacktraceToLogfile()
        {
            printStacktrace();
        }

        public void BeginClose()
        {
            beginClose();
        }

        public void ForceGarbageCollection()
        {
            // Logged at Error level, not Information, so the forced collection and its duration
            // show up even when the trace source filters out lower severities.
            severity.TraceEvent(TraceEventType.Error, 0, "Asked to force garbage collection.");
            // Environment.TickCount wraps after about 24.9 days of uptime; the subtraction still
            // gives the right elapsed milliseconds as long as the collection itself takes less
            // than that.
            int ts = Environment.TickCount;
            PRIRORA.Diagnostics.GarbageTest.ForceGc2("System Start Sequencer", true);
            severity.TraceEvent(TraceEventType.Error, 0, "Garbage collection took {0}ms", Environment.TickCount - ts);
        }

        public void TotalStartupProgress(int progressPercent)
        {
            totalStartupProgress(progressPercent);
        }

        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            // Endpoints are handed to the process-wide registry singleton, so every client in the
            // process sees the same list.
            NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
        }
    }
}
