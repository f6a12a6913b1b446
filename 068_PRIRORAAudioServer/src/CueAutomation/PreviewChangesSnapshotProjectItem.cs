/*
 * Writes a changes snapshot into the saved project and, on load, passes that snapshot to the cue
 * manager as its incoming preview changes snapshot. The snapshot manager produces the snapshot
 * through a given global filter. Save fills a new snapshot, runs the store pass at the current
 * minor version and wraps the result in a private memento inside a ProjectItemMemento; Load and
 * GetSnapshot unwrap only that memento type. The item never reports unsaved data, and its shutdown
 * and wait methods do nothing.
 */
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
  internal class PreviewChangesSnapshotProjectItem : IProjectItem
  {
    /// <summary>
    /// Holds the snapshot inside the project memento; this is the only memento type that Load and
    /// GetSnapshot accept.
    /// </summary>
    private class PreviewChangesSnapshotMemento : ProjectMemento
    {
      public PreviewChangesSnapshotMemento(Snapshot changeSnapshot)
      {
        ChangesSnapshot = changeSnapshot;
      }

      public Snapshot ChangesSnapshot { get; }
    }

    public PreviewChangesSnapshotProjectItem(GlobalFilter previewProjectSaveChangesFilter)
    {
      // The filter is required, because Save passes it to the snapshot manager on every call.
      PriroraAssert.Assert(previewProjectSaveChangesFilter!=null);
      m_previewProjectSaveChangesFilter = previewProjectSaveChangesFilter;
    }

    /// <summary>
    /// Always false, so UnsavedData reports false and ClearUnsavedDataFlag has nothing to clear.
    /// </summary>
    public bool NeedToSave => false;

    public string Name() => "Changes Snapshot";

    public string FileName() => "ChangesSnapshot";

    public int DataMajorVersion() => CurrentMajorVersion;

    public int DataMinorVersion() => CurrentMinorVersion;

    public bool UnsavedData()
    {
      bool unsavedData = NeedToSave;
      s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UnsavedData: Returning {unsavedData}");
      return unsavedData;
    }

    public void ClearUnsavedDataFlag()
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag: Called");
    }

    public void Save(out ProjectItemMemento itemMemento)
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, $"Save: Beginning save of {Name()}...");
      // TickCount differences stay correct across the counter's wraparound, because int
      // subtraction wraps as well.
      int timeStamp = Environment.TickCount;
      var changesSnapshot = new Snapshot();
      // Fills the new, empty snapshot with the changes that the filter selects.
      Singleton<SnapshotManager>.Instance
        .StoreChangesSnapshot(changesSnapshot, m_previewProjectSaveChangesFilter);
      // Runs the store-direction upgrade/downgrade pass at CurrentMinorVersion before the snapshot
      // is wrapped.
      changesSnapshot.AllUpgradeDowngrade(UpgradeDowngrade.Store, CurrentMinorVersion, null);
      // The memento dump is produced only when verbose tracing is on.
      if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
      {
        s_trace.TraceEvent(TraceEventType.Verbose, 0, "Save: Preview changes snapshot looks like:");
        changesSnapshot.ShowMementos("  ");
      }

      var previewChangesSnapshotMemento = new PreviewChangesSnapshotMemento(changesSnapshot);
      IProjectItem thisInterface = this;

      itemMemento = new ProjectItemMemento(previewChangesSnapshotMemento, thisInterface.Name(),
        thisInterface.FileName(), thisInterface.DataMajorVersion(), thisInterface.DataMinorVersion(),
        thisInterface.UnsavedData());
      int newTimeStamp = Environment.TickCount;
      s_trace.TraceEvent(TraceEventType.Information, 0, $"Save: Saving {Name()} took {newTimeStamp - timeStamp}ms");
    }

    public void Load(ProjectItemMemento itemMemento)
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, $"Load: Beginning load of {Name()}...");
      int timeStamp = Environment.TickCount;
      // Cleared first, so a memento of the wrong type leaves the cue manager with no incoming
      // snapshot rather than an older one.
      CueManager.TheCueManager.IncomingPreviewChangesSnapshot = null;
      // A null memento throws here, while a memento of another type is only logged as an error.
      if (itemMemento != null)
      {
        if (itemMemento.Memento is PreviewChangesSnapshotMemento previewChangesSnapshotMemento)
        {
          if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
          {
            s_trace.TraceEvent(TraceEventType.Verbose, 0,
              "Load: Preview changes snapshot looks like:");
            previewChangesSnapshotMemento.ChangesSnapshot.ShowMementos("  ");
          }

          CueManager.TheCueManager.IncomingPreviewChangesSnapshot = previewChangesSnapshotMemento.ChangesSnapshot;
        }
        else
        {
          s_trace.TraceEvent(TraceEventType.Error, 0, "Load: No Preview changes snapshot found!");
        }
      }
      else
      {
        throw new ArgumentNullException(nameof(itemMemento), "Invalid memento data during Load()");
      }

      int newTimeStamp = Environment.TickCount;
      s_trace.TraceEvent(TraceEventType.Information, 0, $"Load: Loading {Name()} took {newTimeStamp - timeStamp}ms");
    }

    public void WaitForLoadCompletion()
    {
    }

    public void Clear()
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "Clear: Clear of " + Name());
    }

    public void SafeShutdown()
    {
    }

    public void WaitForSafeShutdownCompletion()
    {
    }

    public bool CheckValidDataVersion(int majorVersion)
    {
      // Accepts data of the current major version or older and rejects a newer major version.
      return majorVersion <= ((IProjectItem) this).DataMajorVersion();
    }

    public Snapshot GetSnapshot(ProjectItemMemento itemMemento)
    {
      if (itemMemento != null)
      {
        // Returns null for a memento of any other type, as it does for a null memento.
        return (itemMemento.Memento as PreviewChangesSnapshotMemento)?.ChangesSnapshot;
      }

      return null;
    }

    private const int CurrentMajorVersion = 1;
    private const int CurrentMinorVersion = 36;

    private static readonly SeverityTraceSource s_trace =
      new SeverityTraceSource("PreviewChangesSnapshotProjectItem", SourceLevels.Information);

    private readonly GlobalFilter m_previewProjectSaveChangesFilter;
  }
}
