/*
 * Keeps the single process-wide ISnapshotManager in a static slot that is filled once through
 * RegisterSnapshotManager and then read through Instance. HasInstance lets callers test for
 * registration without the error trace that Instance emits.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.Snapshots
{
    public static class SnapshotManagerHolder
    {
        public static bool HasInstance => _instance != null;

        public static ISnapshotManager Instance
        {
            get
            {
                // Reading before registration only logs an error and still returns null, so
                // callers must handle a null manager.
                if (_instance == null) {
                    s_trace.TraceEvent(TraceEventType.Error, "Instance accessed but no ISnapshotManager instance has been registered.");
                }

                return _instance;
            }
        }

        public static void RegisterSnapshotManager(ISnapshotManager snapshotManager)
        {
            // The assert guards against a second registration replacing the first manager.
            UtilsLib.PriroraAssert.Assert(_instance == null, "SnapshotManagerHolder.RegisterSnapshotHolder called more than once.");
            _instance = snapshotManager;
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(SnapshotManagerHolder), SourceLevels.Information);
        private static ISnapshotManager _instance;
    }
}
