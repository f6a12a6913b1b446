/*
 * Saves the snapshot changes made through the global filter as a project item and hands them back
 * to the cue manager on load. Save builds a fresh Snapshot and fills it through the MenuItemType
 * singleton's CopyMethod, using the filter passed to the constructor. It then downgrades the
 * snapshot to minor version 35 and wraps it in a private ChangesMemento inside a
 * ProjectItemMemento. Load unwraps that memento and stores its snapshot in CueManager's
 * IncomingPreviewChangesSnapshot. The item never reports unsaved data, and its clear, shutdown and
 * wait members only trace or do nothing.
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
    internal class ChangesSnapshotProjectItem : IProjectItem
    {
        private const int MajorDataVersion = 1;

        private readonly GlobalFilter globalFilter;

        public ChangesSnapshotProjectItem(GlobalFilter filter)
        {
            // A null filter fails the assertion here; Save later passes this filter to CopyMethod.
            PriroraAssert.Assert(filter != null);
            globalFilter = filter;
        }

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("PreviewChangesSnapshotProjectItem", SourceLevels.Information);

        #region Implementation of IProjectItem

        /// <summary>
        /// Always false, so UnsavedData always returns false and the memento never marks pending
        /// changes.
        /// </summary>
        public bool IsDirty
        {
            get { return false; }
        }

        public string Name()
        {
            return "Changes Snapshot";
        }

        public string FileName()
        {
            return "ChangesSnapshot";
        }

        public int DataMajorVersion()
        {
            return MajorDataVersion;
        }

        public int DataMinorVersion()
        {
            // Minor version 35 is the same target Save downgrades to, so the snapshot content and
            // the version recorded in the memento agree.
            return 35;
        }

        public bool UnsavedData()
        {
            bool flag = IsDirty;
            Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("UnsavedData: Returning {0}", flag));
            return flag;
        }

        public void ClearUnsavedDataFlag()
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag: Called");
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Save: Beginning save of " + Name() + "...");
            int tickCount = Environment.TickCount;
            Snapshot snapshot = new Snapshot();
            Singleton<MenuItemType>.Instance.CopyMethod(snapshot, globalFilter);
            // Converts the snapshot content down to minor version 35, the value DataMinorVersion
            // reports, before it is wrapped.
            snapshot.AllUpgradeDowngrade(UpgradeDowngrade.Downgrade, 35, null);
            // The dump is produced only when verbose tracing is enabled, so it costs nothing at
            // the default Information level.
            if (Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0,
                    "Save: Preview changes snapshot looks like:");
                snapshot.ShowMementos("  ");
            }
            ChangesMemento projectMemento = new ChangesMemento(snapshot);
            IProjectItem item = this;
            // The calls go through the IProjectItem reference, so the memento records the same
            // name, file name, versions and unsaved flag the interface reports.
            itemMemento = new ProjectItemMemento(projectMemento, item.Name(), item.FileName(), item.DataMajorVersion(),
                item.DataMinorVersion(), item.UnsavedData());
            int tickCount2 = Environment.TickCount;
            // Elapsed time is the difference of two Environment.TickCount readings in
            // milliseconds, e.g. 1000 then 1042 logs 42ms.
            Tracer.TraceEvent(TraceEventType.Information, 0,
                string.Format("Save: Saving {0} took {1}ms", Name(), tickCount2 - tickCount));
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Load: Beginning load of " + Name() + "...");
            int tickCount = Environment.TickCount;
            // Cleared before any check, so a memento without a ChangesMemento leaves the incoming
            // snapshot null rather than one kept from an earlier load.
            Singleton<CueManager>.Instance.IncomingPreviewChangesSnapshot = null;
            if (itemMemento != null)
            {
                ChangesMemento changesMemento = itemMemento.Memento as ChangesMemento;
                if (changesMemento != null)
                {
                    if (Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        Tracer.TraceEvent(TraceEventType.Verbose, 0,
                            "Load: Preview changes snapshot looks like:");
                        changesMemento.ChangesSnapshot.ShowMementos("  ");
                    }
                    Singleton<CueManager>.Instance.IncomingPreviewChangesSnapshot = changesMemento.ChangesSnapshot;
                }
                else
                {
                    // A memento of the wrong type is only logged; the load goes on and the
                    // incoming snapshot stays null.
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Load: No Preview changes snapshot found!");
                }
            }
            else
            {
                // A null memento throws after the incoming snapshot has already been cleared, and
                // the timing trace is not written.
                throw new NullReferenceException("Invalid memento data during Load()");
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

        public bool CheckValidDataVersion(int majorVersion)
        {
            // Accepts any major version up to 1: data saved as 0 or 1 loads, while 2 is rejected.
            // The minor version is not checked.
            return majorVersion <= DataMajorVersion();
        }
        #endregion

        /// <summary>
        /// Reads the snapshot out of a memento without touching CueManager; returns null for a null
        /// memento or for one holding another memento type.
        /// </summary>
        public Snapshot GetChangesSnapshot(ProjectItemMemento itemMemento)
        {
            if (itemMemento == null)
            {
                return null;
            }
            ChangesMemento changesMemento = itemMemento.Memento as ChangesMemento;
            return changesMemento == null ? null : changesMemento.ChangesSnapshot;
        }

        #region Nested type: ChangesMemento

        /// <summary>
        /// Holds the snapshot reference given at construction; Load and GetChangesSnapshot find it
        /// by a type test on the wrapped memento.
        /// </summary>
        private class ChangesMemento : ProjectMemento
        {
            private readonly Snapshot changesSnapshot;

            public ChangesMemento(Snapshot snapshot)
            {
                changesSnapshot = snapshot;
            }

            public Snapshot ChangesSnapshot
            {
                get { return changesSnapshot; }
            }
        }

        #endregion
    }
}
