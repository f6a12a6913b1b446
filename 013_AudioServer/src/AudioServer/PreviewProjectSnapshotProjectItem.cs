/*
 * Saves the cue manager's current project snapshot as a project item and returns it to the cue
 * manager on load. Save asks CueManager.StoreProjectSnapshot for a snapshot and downgrades it to
 * minor version 35. It then wraps it in a private PreviewProjectMemento and packs that into a
 * ProjectItemMemento with this item's name, file name and versions. Load reverses the wrapping and
 * sets CueManager's IncomingPreviewProjectSnapshot, clearing it first so a missing or mismatched
 * memento leaves it null. The item never reports unsaved data, and its clear, shutdown and wait
 * members only trace or do nothing.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class PreviewProjectSnapshotProjectItem : IProjectItem
    {
        private const int MajorDataVersion = 1;

        /// <summary>
        /// Needs no state: each save takes its snapshot from the CueManager singleton.
        /// </summary>
        public PreviewProjectSnapshotProjectItem()
        {
        }

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("PreviewProjectSnapshotProjectItem", SourceLevels.Information);

        #region Implementation of IProjectItem

        public string Name()
        {
            return "Preview Project Snapshot";
        }

        public string FileName()
        {
            return "PreviewProjectSnapshot";
        }

        public int DataMajorVersion()
        {
            return MajorDataVersion;
        }

        public int DataMinorVersion()
        {
            // Minor version 35 is the same target Save downgrades to, so the stored snapshot and
            // the recorded version agree.
            return 35;
        }

        public bool IsDirty
        {
            // Always false, so UnsavedData always returns false and the memento never marks
            // pending changes.
            get { return false; }
        }

        public bool UnsavedData()
        {
            bool flag = IsDirty;
            Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("UnsavedData: Returning {0}", flag));
            return flag;
        }

        public void ClearUnsavedDataFlag()
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag Called");
        }

        public void Save(out ProjectItemMemento wrapperMemento)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Save: Save of " + Name() + " beginning...");
            int tickCount = Environment.TickCount;
            // Each save takes a new snapshot from the cue manager; this item keeps none of its own
            // between calls.
            Snapshot previewProjectSnapshot = Singleton<CueManager>.Instance.StoreProjectSnapshot();
            // Converts the snapshot content down to minor version 35, the value DataMinorVersion
            // reports, before it is wrapped.
            previewProjectSnapshot.AllUpgradeDowngrade(UpgradeDowngrade.Downgrade,
                35, null);
            PreviewProjectSnapshotProjectItem.PreviewProjectMemento projectMemento =
                new PreviewProjectSnapshotProjectItem.PreviewProjectMemento(previewProjectSnapshot);
            // The dump is produced only when verbose tracing is enabled, so it costs nothing at
            // the default Information level.
            if (Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0,
                    "Save: Preview Project snapshot looks like:");
                previewProjectSnapshot.ShowMementos("    ");
            }
            IProjectItem item = this;
            // The calls go through the IProjectItem reference, so the memento records exactly what
            // the interface reports, including the always-false unsaved flag.
            wrapperMemento = new ProjectItemMemento(projectMemento, item.Name(), item.FileName(), item.DataMajorVersion(),
                item.DataMinorVersion(), item.UnsavedData());
            int tickCount2 = Environment.TickCount;
            // Elapsed time is the difference of two Environment.TickCount readings in
            // milliseconds, e.g. 5000 then 5120 logs 120ms.
            Tracer.TraceEvent(TraceEventType.Information, 0,
                string.Format("Save: Saving {0} took {1}ms", Name(), tickCount2 - tickCount));
        }

        public void Load(ProjectItemMemento projectMemento)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Load: Load of " + Name() + " beginning...");
            int tickCount = Environment.TickCount;
            // Cleared before any check, so every path below that does not assign it leaves the
            // incoming snapshot null rather than one kept from an earlier load.
            Singleton<CueManager>.Instance.IncomingPreviewProjectSnapshot = null;
            if (projectMemento != null)
            {
                PreviewProjectSnapshotProjectItem.PreviewProjectMemento previewMemento = projectMemento.Memento as PreviewProjectSnapshotProjectItem.PreviewProjectMemento;
                if (previewMemento != null)
                {
                    if (Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        Tracer.TraceEvent(TraceEventType.Verbose, 0,
                            "Load: Preview Project changes snapshot looks like:");
                        previewMemento.PreviewProjectSnapshot.ShowMementos("  ");
                    }
                    Singleton<CueManager>.Instance.IncomingPreviewProjectSnapshot = previewMemento.PreviewProjectSnapshot;
                }
                else
                {
                    // A memento of the wrong type is only logged as an error; the load completes
                    // with the incoming snapshot null.
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Load: No preview project snapshot found!");
                }
            }
            else
            {
                // Unlike the changes snapshot item, a null memento is only a warning here, so a
                // project with no preview data still loads and the timing trace is written.
                Tracer.TraceEvent(TraceEventType.Warning, 0,
                    "Load: No preview data to load.");
            }
            int tickCount2 = Environment.TickCount;
            Tracer.TraceEvent(TraceEventType.Information, 0,
                string.Format("Load: Loading {0} took {1}ms", Name(), tickCount2 - tickCount));
        }

        public void WaitForLoadCompletion()
        {
        }

        public void Clear()
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Clear: Clear of " + Name());
        }

        public void SafeShutdown()
        {
        }

        public void WaitForSafeShutdownCompletion()
        {
        }

        public bool CheckValidDataVersion(int dataMajorVer)
        {
            // Accepts any major version up to 1: data saved as 0 or 1 loads, while 2 is rejected.
            // The minor version is not checked.
            return dataMajorVer <= DataMajorVersion();
        }
        #endregion

        /// <summary>
        /// Reads the snapshot out of a memento without touching CueManager; returns null for a null
        /// memento or for one holding another memento type.
        /// </summary>
        public Snapshot GetPreviewProjectSnapshot(ProjectItemMemento itemMemento)
        {
            if (itemMemento == null)
            {
                return null;
            }
            PreviewProjectSnapshotProjectItem.PreviewProjectMemento previewMemento = itemMemento.Memento as PreviewProjectSnapshotProjectItem.PreviewProjectMemento;
            return previewMemento == null ? null : previewMemento.PreviewProjectSnapshot;
        }



        #region Nested type: PreviewProjectMemento

        /// <summary>
        /// Holds the snapshot reference given at construction; Load and GetPreviewProjectSnapshot
        /// find it by a type test on the wrapped memento.
        /// </summary>
        private class PreviewProjectMemento : ProjectMemento
        {
            private readonly Snapshot previewProjectSnapshot;

            public PreviewProjectMemento(Snapshot snapshot)
            {
                previewProjectSnapshot = snapshot;
            }

            public Snapshot PreviewProjectSnapshot
            {
                get { return previewProjectSnapshot; }
            }
        }

        #endregion
    }
}
