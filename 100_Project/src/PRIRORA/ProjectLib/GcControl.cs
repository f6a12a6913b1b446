/*
 * Switches the assigner's latency mode to Normal for a stretch of interactive work, and later puts
 * back the mode that was in force before. SetInteractiveGcMode saves the current mode only when
 * none is saved yet, so repeated calls keep the first saved mode. RestoreGcMode acts only when a
 * mode is saved: it forces collections, restores that mode and clears the saved value. Both
 * methods, and the CurLatencyMode read, run under one lock, so a set and a restore cannot
 * interleave.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.ProjectLib
{
    public class GcControl
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ProjectLib.GcControl",
                                                                              SourceLevels
                                                                                  .Information);
        /// <summary>
        /// Null means no interactive period is open; a value is the mode that RestoreGcMode will
        /// put back.
        /// </summary>
        private AssignerLatencyMode? savedLatencyMode;

        // lock for thread synchronization
        private readonly object lockObject = new object();

        public AssignerLatencyMode CurLatencyMode
        {
            get
            {
                lock(lockObject)
                {
                    return ((IAssignerInternals)Assigner.TheAssigner).GetAssignerLatencyMode();
                }
            }
        }

        public void SetInteractiveGcMode()
        {
            lock(lockObject)
            {
                if(savedLatencyMode == null)
                {
                    savedLatencyMode = ((IAssignerInternals)Assigner.TheAssigner).GetAssignerLatencyMode();
                    Log.TraceEvent(TraceEventType.Verbose,
                                       0,
                                       "SetInteractiveGcMode called");
                    ((IAssignerInternals)Assigner.TheAssigner).SetAssignerLatencyMode(AssignerLatencyMode.Normal);
                }
            }
        }

        public void RestoreGcMode()
        {
            lock(lockObject)
            {
                if(savedLatencyMode != null)
                {
                    Log.TraceEvent(TraceEventType.Information,
                                       0,
                                       "Project system is forcing two GC collections prior to restoring GC latency mode to {0}.",
                                       savedLatencyMode.Value);
                    // The collections run before the old latency mode is restored, as the log
                    // message above states.
                    GarbageTest.ForceGc2("Project System", true);
                    ((IAssignerInternals)Assigner.TheAssigner).SetAssignerLatencyMode(savedLatencyMode.Value);
                    savedLatencyMode = null;
                }
            }
        }
    }
}
