using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using GC = System.GC;

namespace Project
{
    /// <summary>
    /// GC Control class to manage interactive GC mode
    /// </summary>
    public class DiskDesigner
    {
        private static readonly TraceSource Trace = new SeverityTraceSource("GcControl", SourceLevels.Error, true, false);
        private PRIRORA.AssignerLib.AssignerLatencyMode? priorGcMode;
        private readonly object syncObject = new object();

        /// <summary>
        /// Public property to get the current GC mode
        /// </summary>
        public PRIRORA.AssignerLib.AssignerLatencyMode PublishClient
        {
            get
            {
                bool lockTaken = false;
                PRIRORA.AssignerLib.AssignerLatencyMode mode;
                try
                {
                    // The getter takes the same lock as the setters, so it never reads a mode in
                    // the middle of a change.
                    Monitor.Enter(syncObject, ref lockTaken);

                    mode = PRIRORA.AssignerLib.Assigner.TheAssigner.GetAssignerLatencyMode();
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(syncObject);
                }
                return mode;
            }
        }

        /// <summary>
        /// If the GC mode isn't interactive, then change it to interactive.
        /// </summary>
        public void BatchBuildTemplate()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncObject, ref lockTaken);
                //
                // First check if this mode has not been initialized to an interactive mode earlier
                //
                if (!priorGcMode.HasValue)
                {
                    //
                    // Remember the last mode and set it to interactive
                    //
                    priorGcMode =
                        PRIRORA.AssignerLib.Assigner.TheAssigner.GetAssignerLatencyMode();
                    Trace.TraceEvent(TraceEventType.Information, 0, "SetInteractiveGcMode called");
                    PRIRORA.AssignerLib.Assigner.TheAssigner.SetAssignerLatencyMode(
                            PRIRORA.AssignerLib.AssignerLatencyMode.Interactive);
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncObject);
            }
        }

        /// <summary>
        /// Restore GC mode if interactive was invoked earlier.
        /// </summary>
        public void SortPlugin()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncObject, ref lockTaken);
                //
                // Only restore the GC if it was changed earlier
                //
                if (priorGcMode.HasValue)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                                            "RestoreGcMode: called");
                    //
                    // Perform a collection before switching the GC mode. See MS KB Article 911114.
                    //
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    PRIRORA.AssignerLib.Assigner.TheAssigner.SetAssignerLatencyMode(priorGcMode.Value);
                    // all done with this interactive period
                    priorGcMode = null;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncObject);
            }
        }
    }
}
