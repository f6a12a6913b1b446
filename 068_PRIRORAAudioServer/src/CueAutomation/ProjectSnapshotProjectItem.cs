/*
 * Saves the cue manager's project snapshot and loads it back as the cue manager's incoming project
 * snapshot, using NeedToSave to track unsaved data. Its memento is a protobuf contract. MakeModel
 * builds the protobuf type model, registers the memento as a subtype of ProjectMemento and adds
 * the cue manager's special types. Save wraps the snapshot after the store pass at the current
 * minor version, and Load accepts only that memento type.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib.Interfaces;
using ProtoBuf;
using ProtoBuf.Meta;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.CueAutomation
{
  internal class ProjectSnapshotProjectItem : IProjectItem
  {
    #region properties

    /// <summary>
    /// The setter traces each change. ClearUnsavedDataFlag writes the field directly, so a clear is
    /// not traced through this setter.
    /// </summary>
    public bool NeedToSave
    {
      get => m_needToSave;
      set
      {
        m_needToSave = value;
        s_trace.TraceEvent(TraceEventType.Verbose, 0, "Need to save set to {0}", m_needToSave);
      }
    }

    #endregion

    #region model methods

    /// <summary>
    /// Builds a new model on each call. Subtype tag 101 identifies ProjectSnapshotMemento in
    /// serialized data, so it must stay the same for saved projects to read back.
    /// </summary>
    public RuntimeTypeModel MakeModel()
    {
      RuntimeTypeModel model = RuntimeTypeModel.Create();
      // Assign projectMemento part of new model
      model[typeof(ProjectMemento)]
        .AddSubType(101, typeof(ProjectSnapshotMemento));

      // Add the necessary special types
      CueManager.AddSpecialTypesToModel(model);
      return model;
    }

    #endregion

    #region IProjectItem

    public string Name() => "Project Snapshot";

    public string FileName() => "ProjectSnapshot";

    public int DataMajorVersion() => CurrentMajorVersion;

    public int DataMinorVersion() => CurrentMinorVersion;

    public bool UnsavedData()
    {
      bool unsavedData = NeedToSave;
      s_trace.TraceEvent(TraceEventType.Verbose, 0, "UnsavedData: Returning {0}", unsavedData);
      return unsavedData;
    }

    public void ClearUnsavedDataFlag()
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag Called");
      m_needToSave = false;
    }

    public void Save(out ProjectItemMemento wrapperMemento)
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "Save: Save of {0} beginning...", Name());

      // begin time stamping
      int timeStamp = Environment.TickCount;

      // Save does not clear NeedToSave; it only records the current value in the wrapper through
      // UnsavedData.
      Snapshot projectShapshot = CueManager.TheCueManager.StoreProjectSnapshot();
      projectShapshot.AllUpgradeDowngrade(UpgradeDowngrade.Store, CurrentMinorVersion, null);
      var memento = new ProjectSnapshotMemento(projectShapshot);

      IProjectItem thisInterface = this;
      wrapperMemento = new ProjectItemMemento(memento, thisInterface.Name(),
        thisInterface.FileName(), thisInterface.DataMajorVersion(), thisInterface.DataMinorVersion(),
        thisInterface.UnsavedData());
      // end timing
      int newTimeStamp = Environment.TickCount;
      s_trace.TraceEvent(TraceEventType.Information, 0,
        "Save: Saving {0} took {1}ms", Name(), newTimeStamp - timeStamp);
    }

    public void Load(ProjectItemMemento projectMemento)
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "Load: Load of {0} beginning...", Name());

      // begin time stamping
      int timeStamp = Environment.TickCount;

      // Cleared first, so a null or mismatched memento leaves no incoming project snapshot. Unlike
      // the preview items, this Load does not trace the snapshot contents.
      CueManager.TheCueManager.IncomingProjectSnapshot = null;
      if (projectMemento != null)
      {
        if (projectMemento.Memento is ProjectSnapshotMemento projectSnapshotMemento)
        {
          CueManager.TheCueManager.IncomingProjectSnapshot = projectSnapshotMemento.ProjectSnapshot;
        }
        else
        {
          s_trace.TraceEvent(TraceEventType.Error, 0, "Load: No project snapshot found!");
        }
      }
      else
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "Load: No data to load.");
      }

      // end timing
      int newTimeStamp = Environment.TickCount;
      s_trace.TraceEvent(TraceEventType.Information, 0, "Load: Loading {0} took {1}ms", Name(),
        newTimeStamp - timeStamp);
    }

    public void WaitForLoadCompletion()
    {
    }

    public void Clear()
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "Clear: Clear of {0}", Name());
    }

    void IProjectItem.SafeShutdown()
    {
    }

    void IProjectItem.WaitForSafeShutdownCompletion()
    {
    }

    /// <summary>
    /// Explicit interface members are reachable only through an IProjectItem reference.
    /// </summary>
    bool IProjectItem.CheckValidDataVersion(int majorVersion)
    {
      return majorVersion <= ((IProjectItem) this).DataMajorVersion();
    }

    /// <summary>
    /// ProtoBuf is returned for every major version.
    /// </summary>
    public MementoSerializationScheme GetMementoSerializationSchemeFromVersion(int majorVersion)
    {
      return MementoSerializationScheme.ProtoBuf;
    }
    #endregion

    /// <summary>
    /// s_trace is static, so the new level applies to every instance.
    /// </summary>
    internal void SetTraceLevel(SourceLevels level)
    {
      s_trace.Switch.Level = level;
    }

    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProjectSnapshotProjectItem");

    [ProtoContract]
    private class ProjectSnapshotMemento : ProjectMemento
    {
      /// <summary>
      /// Tag 1 is the snapshot's protobuf field number within this memento, so changing it breaks
      /// reading of existing data.
      /// </summary>
      [ProtoMember(1)] private Snapshot m_projectSnapshot;

      /// <summary>
      /// A parameterless constructor that protobuf-net uses to create the object during
      /// deserialization.
      /// </summary>
      public ProjectSnapshotMemento()
      {
      }

      public ProjectSnapshotMemento(Snapshot projectnapshot)
      {
        m_projectSnapshot = projectnapshot;
      }

      public Snapshot ProjectSnapshot => m_projectSnapshot;
    }

    #region data

    private bool m_needToSave;

    private const int CurrentMajorVersion = 1;
    private const int CurrentMinorVersion = 36;
    #endregion
  }
}
