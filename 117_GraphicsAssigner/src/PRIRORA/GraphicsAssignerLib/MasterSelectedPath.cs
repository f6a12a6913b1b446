/*
 * Tracks the master selected path per console and fans it out to four text functions: two show the
 * path's display number in a short and a long format, and two show the regularity label in a short
 * and a long form. Initialise must run first. It builds the text functions, passes the same lists
 * to the private path function and subscribes to overview layer changes. Each new input, load or
 * clear sends the path to displays and pushes it into every number and label function. When the
 * path is no longer found in the overview layer, the same happens with an unset path. Number
 * functions also refresh when the path number map changes for their regularity, and each text
 * function resends only when its result changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
public class MasterSelectedPath : Singleton<MasterSelectedPath>
{
  /// <summary>
  /// Also the project item name and file name, so it fixes where the selected path is stored.
  /// </summary>
  public const string FunctionName = "MasterSelectedPath";

  public MasterSelectedPath()
  {
  }

  /// <summary>
  /// The same id the path function is constructed with, readable without touching the instance.
  /// </summary>
  public static NetworkFunctionId FunctionId
  {
    get
    {
      return s_functionId;
    }
  }

  public void Initialise()
  {
    // Format and empty text per function: a display number of 7 shows as "7" and "007", and no
    // number shows as "-" and "---".
    m_numberFunctions = new List<PathNumberFunction>
    {
      new PathNumberFunction("MasterSelectedPathShortFormatRegular", "{0}", "-"),
      new PathNumberFunction("MasterSelectedPathLongFormatRegular", "{0:000}", "---")
    };

    m_regularityFunctions = new List<RegularityLabelFunction>
    {
      new RegularityLabelFunction("MasterSelectedPathShortFormatRegularity", false),
      new RegularityLabelFunction("MasterSelectedPathLongFormatRegularity", true)
    };

    // The path function keeps references to these same list objects, so both sides always see one
    // set of text functions.
    m_pathFunction = new SelectedPathFunction(m_numberFunctions, m_regularityFunctions);
    // If the "Overview" layer is missing or not an OverviewLayer, the cast yields null and the
    // next line throws.
    m_overviewLayer = Singleton<LayerManager>.Instance.GetLayer("Overview") as OverviewLayer;
    m_overviewLayer.OnLayerChanged += OnOverviewLayerChanged;
  }

  private void OnOverviewLayerChanged(int layer, int version)
  {
    var path = m_pathFunction.LastDisplayedValue as RegularityRegularValueEventArgs;

    if (path == null || m_overviewLayer == null)
    {
      return;
    }

    // A result of -1 resets the path function and all four text functions together, mirroring what
    // Input does for a new path.
    if (m_overviewLayer.IndexOfRegular(0, path.Regular, path.Regularity) == -1)
    {
      m_pathFunction.SendToDisplays(s_noPath);

      foreach (var numberFunction in m_numberFunctions)
      {
        numberFunction.SetPath(s_noPath.Regularity, s_noPath.Regular);
      }

      foreach (var regularityFunction in m_regularityFunctions)
      {
        regularityFunction.DisplayedRegularity = s_noPath.Regularity;
      }
    }
  }

  private OverviewLayer m_overviewLayer;

  private SelectedPathFunction m_pathFunction;

  private List<PathNumberFunction> m_numberFunctions;

  private List<RegularityLabelFunction> m_regularityFunctions;

  /// <summary>
  /// Shared static id, so every instance of the path function uses the same name, regularity and
  /// location.
  /// </summary>
  private static readonly NetworkFunctionId s_functionId = new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

  private static readonly RegularityRegularValueEventArgs s_noPath = new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);

  private sealed class SelectedPathFunction : AssignerFunction, IProjectItem
  {
    public SelectedPathFunction(List<PathNumberFunction> numberFunctions, List<RegularityLabelFunction> regularityFunctions)
      : base(MasterSelectedPath.s_functionId, DisplayAs.DisplayAsRegularityAndRegular, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, 0, true)
    {
      m_numberFunctions = numberFunctions;
      m_regularityFunctions = regularityFunctions;

      if (Singleton<Project>.Instance.Client != null)
      {
        // Without a project client the path is neither saved nor loaded. No custom resolver is
        // given, so only the memento's own contract name is accepted.
        Singleton<Project>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4, false);

        Singleton<Project>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type>
        {
          typeof(MasterSelectedPathMemento)
        }, null);
      }
    }

    private const int c_dataMajorVersion = 1;

    private const int c_dataMinorVersion = 1;

    private readonly List<PathNumberFunction> m_numberFunctions;

    private readonly List<RegularityLabelFunction> m_regularityFunctions;

    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MasterSelectedPath");

    private bool m_unsavedData;

    protected override void Input(ValueEventArgs e)
    {
      var path = e as RegularityRegularValueEventArgs;

      if (path == null)
      {
        return;
      }

      // Skipping a repeat path keeps the unsaved flag unchanged and avoids recomputing the text
      // functions.
      if (path.Equals(LastDisplayedValue))
      {
        return;
      }

      // Slave regularities are accepted here; only Load replaces them with the unset path.
      SendToDisplays(path);
      m_unsavedData = true;

      foreach (var numberFunction in m_numberFunctions)
      {
        numberFunction.SetPath(path.Regularity, path.Regular);
      }

      foreach (var regularityFunction in m_regularityFunctions)
      {
        regularityFunction.DisplayedRegularity = path.Regularity;
      }
    }

    string IProjectItem.Name()
    {
      return MasterSelectedPath.FunctionName;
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

    void IProjectItem.Save(out ProjectItemMemento itemMemento)
    {
      var memento = new MasterSelectedPathMemento
      {
        Path = LastDisplayedValue as RegularityRegularValueEventArgs
      };

      var item = ((IProjectItem) this);
      itemMemento = new ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
    }

    void IProjectItem.Load(ProjectItemMemento itemMemento)
    {
      // A missing item memento counts as "no project data" and only logs a warning, while a
      // missing inner memento still throws.
      if (itemMemento == null)
      {
        ((TraceSource) s_trace).TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}", ((IProjectItem) this) .Name());

        return;
      }

      if (itemMemento.Memento == null)
      {
        throw new NullReferenceException("Memento is null.");
      }

      var memento = itemMemento.Memento as MasterSelectedPathMemento;

      if (memento == null)
      {
        throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(MasterSelectedPathMemento)));
      }

      if (memento.Path == null)
      {
        return;
      }

      // A saved slave path, for example, loads as (NotSet, 0), so the number functions show their
      // empty text and the labels show the NotSet label.
      var path = AssignerRegularityHelper.IsSlaveRegularity(memento.Path.Regularity) ? new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0) : memento.Path;

      SendToDisplays(path);

      foreach (var numberFunction in m_numberFunctions)
      {
        numberFunction.SetPath(path.Regularity, path.Regular);
      }

      foreach (var regularityFunction in m_regularityFunctions)
      {
        regularityFunction.DisplayedRegularity = path.Regularity;
      }
    }

    void IProjectItem.WaitForLoadCompletion()
    {
    }

    /// <summary>
    /// Builds a fresh unset path rather than using s_noPath; it carries the same values (NotSet,
    /// 0).
    /// </summary>
    void IProjectItem.Clear()
    {
      var path = new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);
      SendToDisplays(path);

      foreach (var numberFunction in m_numberFunctions)
      {
        numberFunction.SetPath(path.Regularity, path.Regular);
      }

      foreach (var regularityFunction in m_regularityFunctions)
      {
        regularityFunction.DisplayedRegularity = path.Regularity;
      }
    }

    void IProjectItem.SafeShutdown()
    {
    }

    void IProjectItem.WaitForSafeShutdownCompletion()
    {
    }

    /// <summary>
    /// Accepts every version up to the major version, for example 1 but not 2.
    /// </summary>
    bool IProjectItem.CheckValidDataVersion(int version)
    {
      return version <= ((IProjectItem) this) .DataMajorVersion();
    }
  }

  private class PathNumberFunction : AssignerFunction
  {
    /// <summary>
    /// Starts by showing its empty text and listens to path number map changes for as long as it
    /// exists.
    /// </summary>
    public PathNumberFunction(string name, string format, string emptyText)
      : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, new TextValueEventArgs(emptyText), InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, 0, true)
    {
      m_format = format;
      m_emptyText = emptyText;
      PathNumMapViewer.TheViewer.MapChanged += OnPathNumberMapChanged;
    }

    /// <summary>
    /// Ignores network input; its text comes only from SetPath and map changes.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
    }

    public void SetPath(AssignerRegularity regularity, int regular)
    {
      m_regularity = regularity;
      m_regular = regular;
      UpdateDisplay();
    }

    /// <summary>
    /// Map changes for other regularities are ignored, since they cannot change this function's
    /// number.
    /// </summary>
    private void OnPathNumberMapChanged(object sender, AssignerRegularityEventArgs e)
    {
      if (e.Regularity == m_regularity)
      {
        UpdateDisplay();
      }
    }

    /// <summary>
    /// A NotSet regularity, or a lookup that returns -1, shows the empty text. Otherwise the number
    /// is formatted, so a lookup result of 12 gives "12" or "012". Because the last number is
    /// cached and starts at -1, a first SetPath to an unset path sends nothing and the
    /// constructor's empty text stays.
    /// </summary>
    private void UpdateDisplay()
    {
      var displayNumber = -1;

      if (m_regularity != AssignerRegularity.NotSet)
      {
        displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(m_regularity, m_regular);
      }

      if (m_displayNumber == displayNumber)
      {
        return;
      }

      m_displayNumber = displayNumber;
      SendToDisplays(displayNumber != -1 ? new TextValueEventArgs(string.Format(m_format, m_displayNumber)) : new TextValueEventArgs(m_emptyText));
    }

    private readonly string m_format;

    private readonly string m_emptyText;

    private PRIRORA.NetworkTypes.AssignerRegularity m_regularity;

    private int m_regular;

    private int m_displayNumber = -1;
  }

  private class RegularityLabelFunction : AssignerFunction
  {
    public RegularityLabelFunction(string name, bool longLabel)
      : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.NotSet)), InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, 0, true)
    {
      m_longLabel = longLabel;
    }

    /// <summary>
    /// Write-only. Setting the current value again sends nothing, so the label recomputes only on a
    /// real change.
    /// </summary>
    public AssignerRegularity DisplayedRegularity
    {
      set
      {
        if (m_regularity != value)
        {
          m_regularity = value;
          UpdateDisplay();
        }
      }
    }

    /// <summary>
    /// Ignores network input; its label is driven only through DisplayedRegularity.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
    }

    private void UpdateDisplay()
    {
      // The base constructor shows the short NotSet label initially, even on the long-label
      // function, until the first real change.
      var label = m_longLabel ? AssignerRegularityHelper.LongLabel(m_regularity) : AssignerRegularityHelper.Label(m_regularity);
      SendToDisplays(new TextValueEventArgs(label));
    }

    private readonly bool m_longLabel;

    private PRIRORA.NetworkTypes.AssignerRegularity m_regularity;
  }
}

/// <summary>
/// Uses the default contract namespace and has no migration step, unlike the fader memento.
/// </summary>
[DataContract]
public class MasterSelectedPathMemento : ProjectMemento
{
  public MasterSelectedPathMemento()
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

  private RegularityRegularValueEventArgs m_path;
}
}
