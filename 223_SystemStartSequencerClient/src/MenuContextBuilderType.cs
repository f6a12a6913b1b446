/*
 * Receives callbacks from the start sequencer service and forwards Close,
 * PrintStacktraceToLogfile, BeginClose and TotalStartupProgress to the delegates given to the
 * constructor. Reply and ForceGarbageCollection are handled here and only trace or collect.
 * InformLocalEndpoints passes the endpoint list to the NetworkDatabase singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.NetworkDatabaseLib;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// With UseSynchronizationContext false, WCF runs these callbacks on its own threads rather
    /// than a UI context, so the supplied delegates may run on any thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class MenuContextBuilderType : ISystemStartSequencerCallback
    {
        private readonly Action _close;

        private readonly Action _printStacktraceToLogfile;

        private readonly Action _beginClose;

        private readonly Action<int> _totalStartupProgress;

        /// <summary>
        /// Each delegate is invoked without a null check, so passing null makes the matching
        /// callback throw.
        /// </summary>
        public MenuContextBuilderType(Action closeAction, Action printStacktraceToLogfileAction, Action beginCloseAction, Action<int> totalStartupProgressAction)
        {
            _close = closeAction;
            _printStacktraceToLogfile = printStacktraceToLogfileAction;
            _beginClose = beginCloseAction;
            _totalStartupProgress = totalStartupProgressAction;
        }

        /// <summary>
        /// Static, so every instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource("SystemStartSequencerCallbackHandler", true);

        public void Reply(string appName)
        {
            SeverityTraceSource.TraceEvent(TraceEventType.Information, 0, "Reply: callback from server: {0}.", appName);
        }

        public void Close()
        {
            _close();
        }

        public void PrintStacktraceToLogfile()
        {
            _printStacktraceToLogfile();
        }

        public void BeginClose()
        {
            _beginClose();
        }

        public void ForceGarbageCollection()
        {
            SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Asked to force garbage collection.");
            int tick = Environment.TickCount;

            // The second collection reclaims objects whose finalizers ran during the wait.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Garbage collection took {0}ms", Environment.TickCount - tick);
        }

        public void TotalStartupProgress(int progressPercent)
        {
            _totalStartupProgress(progressPercent);
        }

        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
        }
    }
}
