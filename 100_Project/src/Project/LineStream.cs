using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace Project
{
    public class LineStream
    {
        /// <summary>
        ///     Original Garbage collection mode
        /// </summary>
        private AssignerLatencyMode? originalMode;

        /// <summary>
        ///     Lock for thread safety.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Gets the current latency mode.
        /// </summary>
        /// <value>The current latency mode.</value>
        public AssignerLatencyMode SearchServer
        {
            get
            {
                lock (syncRoot)
                {
                    return Assigner.TheAssigner.GetAssignerLatencyMode();
                }
            }
        }

        /// <summary>
        ///     Sets the garbage collection mode to interactive, which is the normal mode for slave clients.
        /// </summary>
        public void OrderDisk()
        {
            lock (syncRoot)
            {
                // Only the first call records the mode; later calls before a restore leave the
                // saved original alone, so nested callers cannot overwrite it with Interactive.
                if (!originalMode.HasValue)
                {
                    originalMode = Assigner.TheAssigner.GetAssignerLatencyMode();
                    trace.TraceEvent(TraceEventType.Information, 0,
                                             "SetInteractiveGcMode called");
                    Assigner.TheAssigner.SetAssignerLatencyMode(AssignerLatencyMode.Interactive);
                }
            }
        }

        /// <summary>
        ///     Restores the garbage collection mode.
        /// </summary>
        public void RebuildStore()
        {
            lock (syncRoot)
            {
                // Restore does nothing unless a mode was saved, so calling it without a prior
                // switch is harmless.
                if (originalMode.HasValue)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "RestoreGcMode: called");
                    // Objects freed by finalizers are only reclaimed by the second collection,
                    // which runs after the finalizers have finished.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    Assigner.TheAssigner.SetAssignerLatencyMode(originalMode.Value);
                    // Clearing the saved mode lets the next OrderDisk record the mode afresh.
                    originalMode = null;
                }
            }
        }


        /// <summary>
        ///     Member trace source.  Use string-named constructor to avoid static initalization order dependencies.
        /// </summary>
        private static readonly TraceSource trace = new SeverityTraceSource("GcControl", SourceLevels.Error);
    }
}
