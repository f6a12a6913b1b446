/*
 * Saves the cue manager's project snapshot as a preview project snapshot and, on load, offers it
 * back to the cue manager as the incoming preview project snapshot. Save takes the snapshot from
 * StoreProjectSnapshot, runs the store pass at the current minor version and wraps it in a private
 * memento; Load and GetSnapshot unwrap only that memento type. The item never reports unsaved
 * data, and its wait and shutdown methods do nothing.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.CueAutomation
{
  internal class PreviewProjectSnapshotProjectItem : IProjectItem
  {
    #region IProjectItem

    public string Name() => "Preview Project Snapshot";

    public string FileName() => "PreviewProjectSnapshot";

    public int DataMajorVersion() => CurrentMajorVersion;

    public int DataMinorVersion() => CurrentMinorVersion;

    /// <summary>
    /// Always false, so ClearUnsavedDataFlag only writes a trace.
    /// </summary>
    public bool NeedToSave => false;

    public bool UnsavedData()
    {
      bool unsavedData = NeedToSave;
      s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UnsavedData: Returning {unsavedData}");
      return unsavedData;
    }

    public void ClearUnsavedDataFlag()
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag Called");
    }

    public void Save(out ProjectItemMemento wrapperMemento)
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "Save: Save of " + Name() + " beginning...");
      // begin timing
      int timeStamp = Environment.TickCount;

      Snapshot previewProjectSnapshot = CueManager.TheCueManager.StoreProjectSnapshot();
      // Runs the store-direction pass at CurrentMinorVersion before the snapshot is wrapped.
      previewProjectSnapshot.AllUpgradeDowngrade(UpgradeDowngrade.Store, CurrentMinorVersion, null);
      var memento = new PreviewProjectSnapshotMemento(previewProjectSnapshot);

      if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
      {
        s_trace.TraceEvent(TraceEventType.Verbose, 0,
          "Save: Preview Project snapshot looks like:");
        previewProjectSnapshot.ShowMementos("    ");
      }

      IProjectItem thisInterface = this;
      wrapperMemento = new ProjectItemMemento(memento, thisInterface.Name(),
        thisInterface.FileName(), thisInterface.DataMajorVersion(), thisInterface.DataMinorVersion(),
        thisInterface.UnsavedData());

      // finish timing
      int newTimeStamp = Environment.TickCount;
      s_trace.TraceEvent(TraceEventType.Information, 0, $"Save: Saving {Name()} took {newTimeStamp - timeStamp}ms");
    }

    public void Load(ProjectItemMemento projectMemento)
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "Load: Load of " + Name() + " beginning...");
      // begin timing
      int timeStamp = Environment.TickCount;

      // Cleared before the memento is checked, so a missing or mismatched memento leaves no
      // incoming snapshot.
      CueManager.TheCueManager.IncomingPreviewProjectSnapshot = null;
      // A null memento only logs a warning here and a mismatched one logs an error; neither case
      // throws.
      if (projectMemento != null)
      {
        if (projectMemento.Memento is PreviewProjectSnapshotMemento previewProjectSnapshotMemento)
        {
          if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
          {
            s_trace.TraceEvent(TraceEventType.Verbose, 0,
              "Load: Preview Project changes snapshot looks like:");
            previewProjectSnapshotMemento.PreviewProjectSnapshot.ShowMementos("  ");
          }

          CueManager.TheCueManager.IncomingPreviewProjectSnapshot =
            previewProjectSnapshotMemento.PreviewProjectSnapshot;
        }
        else
        {
          s_trace.TraceEvent(TraceEventType.Error, 0, "Load: No preview project snapshot found!");
        }
      }
      else
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "Load: No preview data to load.");
      }

      // finish timing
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

    public bool CheckValidDataVersion(int dataMajorVer)
    {
      // Major versions up to the current one load; newer ones are refused.
      return dataMajorVer <= ((IProjectItem) this).DataMajorVersion();
    }

    #endregion

    public Snapshot GetSnapshot(ProjectItemMemento itemMemento)
    {
      if (itemMemento != null)
      {
        // Returns null when the memento is of another type.
        return (itemMemento.Memento as PreviewProjectSnapshotMemento)?.PreviewProjectSnapshot;
      }

      return null;
    }

    private static readonly SeverityTraceSource s_trace =
      new SeverityTraceSource("PreviewProjectSnapshotProjectItem", SourceLevels.Information);

    /// <summary>
    /// Wraps the snapshot; Load and GetSnapshot test for this type.
    /// </summary>
    private class PreviewProjectSnapshotMemento : ProjectMemento
    {
      public PreviewProjectSnapshotMemento(Snapshot projectSnapshot)
      {
        PreviewProjectSnapshot = projectSnapshot;
      }

      public Snapshot PreviewProjectSnapshot { get; }
    }

    private const int CurrentMajorVersion = 1;
    private const int CurrentMinorVersion = 36;
  }
}
