/*
 * Holds the master fader's current path, a regularity and regular pair, as a per-console assigner
 * function. It stores the path with the project and falls back to an unset path when the path is
 * no longer found in the overview layer. Initialise creates the private function, which registers
 * itself with the project client when one exists, and subscribes to overview layer changes. Input
 * shows each new non-slave path and marks data unsaved. Save and Load move the last displayed path
 * through a memento, and a custom resolver maps the memento's contract name from either of two
 * namespaces onto the one type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
public class MasterFaderPath : Singleton<MasterFaderPath>
{
  public MasterFaderPath()
  {
  }

  private OverviewLayer m_overviewLayer;

  /// <summary>
  /// One shared unset path (NotSet, 0), sent whenever the displayed path drops out of the overview
  /// layer.
  /// </summary>
  private static readonly RegularityRegularValueEventArgs s_noPath = new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);

  /// <summary>
  /// Must run before any layer change or input. If the "Overview" layer is missing or is not an
  /// OverviewLayer, the `as` cast yields null and the subscription below throws.
  /// </summary>
  public void Initialise()
  {
    m_pathFunction = new MasterFaderPathFunction("MasterFaderPath");
    m_overviewLayer = Singleton<LayerManager>.Instance.GetLayer("Overview") as OverviewLayer;
    m_overviewLayer.OnLayerChanged += OnOverviewLayerChanged;
  }

  /// <summary>
  /// The layer and version arguments are not used. Only the last displayed path is rechecked, and a
  /// lookup result of -1 replaces it with the unset path.
  /// </summary>
  private void OnOverviewLayerChanged(int layer, int version)
  {
    var path = m_pathFunction.LastDisplayedValue as RegularityRegularValueEventArgs;

    // LastDisplayedValue is null until something has been shown, or is of another type, so there
    // is nothing to check.
    if (path == null || m_overviewLayer == null)
    {
      return;
    }

    if (m_overviewLayer.IndexOfRegular(0, path.Regular, path.Regularity) == -1)
    {
      m_pathFunction.SendToDisplays(s_noPath);
    }
  }

  private MasterFaderPathFunction m_pathFunction;

  private sealed class MasterFaderPathFunction : AssignerFunction, IProjectItem
  {
    public MasterFaderPathFunction(string name)
      : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsRegularityAndRegular, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, 0, true)
    {
      // Without a project client the function still works but is neither saved nor loaded. The
      // resolver passed here lets memento data written under either contract namespace
      // deserialize.
      if (Singleton<Project>.Instance.Client != null)
      {
        Singleton<Project>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4, false);
        Singleton<Project>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type>
        {
          typeof(MasterFaderPathMemento)
        }, new MasterFaderPathDataContractResolver());
      }
    }

    private const int c_dataMajorVersion = 1;

    private const int c_dataMinorVersion = 1;

    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MasterFaderPath");

    /// <summary>
    /// Set only by Input and cleared only through ClearUnsavedDataFlag; Load and Clear leave it as
    /// it is.
    /// </summary>
    private bool m_unsavedData;

    protected override void Input(ValueEventArgs e)
    {
      var path = e as RegularityRegularValueEventArgs;

      if (path == null)
      {
        return;
      }

      // Repeating the displayed path neither resends it nor marks the project unsaved.
      if (path.Equals(LastDisplayedValue))
      {
        return;
      }

      // Slave regularities are dropped, so the previous path stays on the displays.
      if (AssignerRegularityHelper.IsSlaveRegularity(path.Regularity))
      {
        return;
      }

      SendToDisplays(path);
      m_unsavedData = true;
    }

    string IProjectItem.Name()
    {
      return "MasterFaderPath";
    }

    string IProjectItem.FileName()
    {
      return ((IProjectItem) this) .Name();
    }

    int IProjectItem.DataMajorVersion()
    {
      return 1;
    }

    int IProjectItem.DataMinorVersion()
    {
      return 1;
    }

    bool IProjectItem.UnsavedData()
    {
      return m_unsavedData;
    }

    void IProjectItem.ClearUnsavedDataFlag()
    {
      m_unsavedData = false;
    }

    /// <summary>
    /// If nothing or a non-path value was displayed, Path is null, and loading that memento later
    /// leaves the displays unchanged.
    /// </summary>
    void IProjectItem.Save(out ProjectItemMemento itemMemento)
    {
      var memento = new MasterFaderPathMemento
      {
        Path = LastDisplayedValue as RegularityRegularValueEventArgs
      };

      var item = ((IProjectItem) this);
      itemMemento = new ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
    }

    void IProjectItem.Load(ProjectItemMemento itemMemento)
    {
      // Both a missing item memento and a missing inner memento are treated as errors here rather
      // than as empty data.
      if (itemMemento == null || itemMemento.Memento == null)
      {
        throw new NullReferenceException("Memento is null.");
      }

      var memento = itemMemento.Memento as MasterFaderPathMemento;

      if (memento == null)
      {
        throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(MasterFaderPathMemento)));
      }

      if (memento.Path == null)
      {
        return;
      }

      SendToDisplays(memento.Path);
    }

    void IProjectItem.WaitForLoadCompletion()
    {
    }

    void IProjectItem.Clear()
    {
      SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0));
    }

    void IProjectItem.SafeShutdown()
    {
    }

    void IProjectItem.WaitForSafeShutdownCompletion()
    {
    }

    /// <summary>
    /// Accepts every version up to the major version, so 0 and 1 pass and 2 fails.
    /// </summary>
    bool IProjectItem.CheckValidDataVersion(int version)
    {
      return version <= ((IProjectItem) this) .DataMajorVersion();
    }
  }
}

[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")]
public class MasterFaderPathMemento : ProjectMemento
{
  public MasterFaderPathMemento()
  {
  }

  [DataMember]
  public RegularityRegularValueEventArgs Path
  {
    get
    {
      return m_path;
    }

    set
    {
      m_path = value;
    }
  }

  [DataMember]
  public RegularValueEventArgs Snapshot
  {
    get
    {
      return m_snapshot;
    }

    // Only the serializer fills this member; code reads it solely for migration.
    private set
    {
      m_snapshot = value;
    }
  }

  /// <summary>
  /// Runs after deserialization. When only Snapshot was stored, its regularity and regular become
  /// Path. When both were stored, Path wins and Snapshot is ignored.
  /// </summary>
  [OnDeserialized]
  private void MigrateSnapshot(StreamingContext context)
  {
    if (Snapshot != null && Path == null)
    {
      Path = new RegularityRegularValueEventArgs(Snapshot.Regularity, Snapshot.Regular);
    }
  }

  private RegularityRegularValueEventArgs m_path;

  private RegularValueEventArgs m_snapshot;
}

public class MasterFaderPathDataContractResolver : DataContractResolver
{
  public MasterFaderPathDataContractResolver()
  {
  }

  private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MasterFaderPathDataContractResolver", SourceLevels.Warning);

  /// <summary>
  /// Either contract namespace with the name MasterFaderPathMemento resolves to the same memento
  /// type by assembly-qualified name. Every other name goes to the default resolver.
  /// </summary>
  public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
  {
    if (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes" || typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")
    {
      ((TraceSource) s_trace).TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);

      return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
    }

    return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
  }

  /// <summary>
  /// Writing is left to the default resolver, so saved data carries the standard contract name of
  /// the type.
  /// </summary>
  public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
  {
    return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
  }
}
}
