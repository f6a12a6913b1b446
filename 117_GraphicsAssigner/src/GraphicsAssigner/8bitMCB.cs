namespace GraphicsAssigner
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using System.Diagnostics;
  using PRIRORA.NetworkTypes;
  using PRIRORA.DisplayUtils;
  using PRIRORA.AssignerLib;
  using PRIRORA.Severity;

  /// <summary>
  /// Shows a line of text built from the longest legend of the function that helperControl is
  /// assigned to, and ignores all surface input. The text and the base colour are refreshed each
  /// time that function's prepare data changes.
  /// </summary>
  public class ToolbarSiteRegistryTree : AssignerFunction
  {
    /// <summary>
    /// A single static empty text value that every instance passes to the base constructor as its
    /// initial display value, before any prepare data arrives.
    /// </summary>
    private static readonly TextValueEventArgs emptyTextValue = new TextValueEventArgs(string.Empty);

    private readonly AutoEventAssignerControl helperControl;
    /// <summary>
    /// A composite format string whose {0} receives e.LongestLegend(); for example, "[{0}]" with a
    /// longest legend of "Scroll" displays "[Scroll]".
    /// </summary>
    private readonly string displayFormat;

    // displayFormat formats the string to be displayed from the longest legend
    public ToolbarSiteRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string functionName, AssignerFunctionLocation location, string displayFormat) : base(name, regularity, regular, index, DisplayAs.DialogPriority, emptyTextValue, InputValidity.ValidOffline, OutputValidity.NotValidOffline, DisplayUnits.Percent, LedColourType.Green)
    {
      this.displayFormat = displayFormat;

      this.helperControl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.AllClient);
      this.helperControl.PrepareChanged += OnHelperPrepareChanged;

      this.AddLegend("FmLg");

      // Binds the helper to functionName at this function's own regularity, regular and index, in
      // the location the caller chose.
      Assigner.TheAssigner.AssignByName(this.helperControl, functionName, regularity, regular, index, location);
    }

    // Update the display string when controller setup data changes
    private void OnHelperPrepareChanged(object sender, PrepareEventArgs e)
    {
      // The colour follows the target function's prepare data rather than a fixed colour of this
      // function.
      this.SetBaseColour(e.BaseColour);

      // string.Format throws ArgumentNullException if displayFormat is null, and FormatException
      // if it refers to an index above {0}.
      string text = string.Format(this.displayFormat, e.LongestLegend());

      this.SendToDisplays(new TextValueEventArgs(text));
    }

    /// <summary>
    /// The display is driven only by the helper's prepare data, so key or fader input from the
    /// surface is discarded.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
      // Disable input
    }
  }
  /// <summary>
  /// A scroll fader whose range is rebuilt from the item count given to FindCommandAndTestStream.
  /// It records the last fader position, and when the list shrinks below that position it moves the
  /// fader to the new end.
  /// </summary>
  public class ResourceSerializerRegistryTree : AssignerFunction
  {
    // the control surface's travel distance
    public const double userDataAndcancelInitialized = 10;

    // an offset for the control surface's positional range
    public const double colorListAndcancelInitialized = 0;

    /// <summary>
    /// The last position in item units, taken either from fader input or from the clamp in
    /// FindCommandAndTestStream.
    /// </summary>
    private double position;
    /// <summary>
    /// Stays 0 until FindCommandAndTestStream is first called, and is read by CollatePrepareData to
    /// build the range.
    /// </summary>
    private double scrolledItemCount;

    /// <summary>
    /// Takes regular before regularity, the reverse of the order it passes them to the base, so
    /// callers must use this order.
    /// </summary>
    public ResourceSerializerRegistryTree(string name, int regular, AssignerRegularity regularity, int index) : base(name, regularity, regular, index, DisplayAs.MovingFader, new RealValueEventArgs(0))
    {
      this.AddLegend("Scrl");
      this.AddLegend("Scroll");
    }

    // the number of items the scrolled list has.
    public double ScrolledItemCount
    {
      get
      {
        return this.scrolledItemCount;
      }

      // Private, so the count changes only through FindCommandAndTestStream.
      private set
      {
        this.scrolledItemCount = value;
      }
    }

    protected override void Input(ValueEventArgs e)
    {
      // handle controller fader input
      RealValueEventArgs realValue = e as RealValueEventArgs;
      // Input that is not a real value leaves position unchanged and is not echoed.
      if (realValue != null)
      {
        this.position = realValue.RealValue;
        // The received event is forwarded unchanged, so the displays show the position the fader
        // reported.
        this.SendToDisplays(e);
      }
    }

    // prepare the control surface with information about the travel distance
    protected override void CollatePrepareData()
    {
      // Created once on the first collation and reused afterwards, so the assignments below
      // overwrite the previous values each time.
      if (this.PrepareData == null)
      {
        this.PrepareData = new RealPrepareEventArgs();
      }

      // A direct cast, so PrepareData must be a RealPrepareEventArgs; any other type throws
      // InvalidCastException here.
      RealPrepareEventArgs prepareData = (RealPrepareEventArgs)this.PrepareData;

      // the controller manages a scrolled list's travel distance
      prepareData.TravelMultiplier = userDataAndcancelInitialized / this.ScrolledItemCount;
      // Travel and scaled ranges are both 0 to the item count with linear mapping, so a travel
      // value equals an item position; with 40 items both run from 0 to 40.
      prepareData.MappingScale = ScaleType.Linear;
      prepareData.TravelMin = prepareData.ScaledMin = 0;
      prepareData.TravelMax = prepareData.ScaledMax = this.ScrolledItemCount;

      // The base runs last, once the range fields hold the current count.
      base.CollatePrepareData();
    }

    // command the control surface to move to position.
    public void FindCommandAndTestStream(double itemCount)
    {
      // remember the number of items to be scrolled through
      this.ScrolledItemCount = itemCount;

      // check for need to force scrollbar control to move
      double currentPosition = this.position;
      // Position 12 with a new count of 40 stays in range and takes the full re-prepare. Position
      // 50 with a count of 40 falls through, and the fader is moved to 40.
      if (currentPosition <= itemCount)
      {
        this.PrepareAgain();
        return;
      }

      // The new range is prepared first and only then is the clamped position sent, so the
      // displays receive a position inside the new range.
      this.PrepareAgainNoDisplay();
      this.position = this.ScrolledItemCount;
      this.SendToDisplays(new RealValueEventArgs(this.position));
    }
  }
  /// <summary>
  /// A momentary LED: switch On lights it, switch Off darkens it, and every other switch type or
  /// value type changes nothing.
  /// </summary>
  public class ReferenceQueueRegistryTree : AssignerFunction
  {
    /// <summary>
    /// legends is optional; null adds no legends.
    /// </summary>
    public ReferenceQueueRegistryTree(string name, int regular, AssignerRegularity regularity, int index, string[] legends = null) : base(name, regularity, regular, index, DisplayAs.Led, LedValueEventArgs.Off)
    {
      if (legends != null)
      {
        this.AddLegends(legends);
      }
    }

    protected override void Input(ValueEventArgs e)
    {
      SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
      if (switchValue != null)
      {
        // key press
        if (switchValue.SwitchValue == SwitchEventType.On)
        {
          this.SendToDisplays(LedValueEventArgs.On);
        }
        else if (switchValue.SwitchValue == SwitchEventType.Off)
        {
          this.SendToDisplays(LedValueEventArgs.Off);
        }
      }
    }
  }
  public class RegistryTableRegistryTree : AssignerFunction
  {
    private bool isOn;
    /// <summary>
    /// A latching toggle LED. Each On press flips the state, Set and Reset force it on or off, and
    /// Off (the release) is ignored so letting go keeps the state.
    /// </summary>
    public RegistryTableRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string[] legends = null, bool initialState = false) : base(name, regularity, regular, index, DisplayAs.Led, null)
    {
      if (legends != null)
      {
        this.AddLegends(legends);
      }

      // The base receives null as its initial value, so the LED state comes only from isOn through
      // UpdateLed.
      this.isOn = initialState;

      // Sent at construction so the displays show initialState before any input arrives.
      this.UpdateLed();
    }

    private void UpdateLed()
    {
      this.SendToDisplays(this.isOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
    }

    protected override void Input(ValueEventArgs e)
    {
      SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
      if (switchValue != null)
      {
        bool changed = false;

        // key press
        if (switchValue.SwitchValue == SwitchEventType.On)
        {
          // Starting off, On gives true, Off leaves it true, and the next On gives false.
          this.isOn = !this.isOn;
          changed = true;
        }
        else if (switchValue.SwitchValue == SwitchEventType.Set)
        {
          this.isOn = true;
          changed = true;
        }
        else if (switchValue.SwitchValue == SwitchEventType.Reset)
        {
          this.isOn = false;
          changed = true;
        }

        // The LED is sent only when the switch type changed the state, so Off and other values
        // produce no output.
        if (changed)
        {
          this.UpdateLed();
        }
      }
    }
  }
  /// <summary>
  /// Forwards a meter that follows a path. pathHelper watches the path function, and each path it
  /// reports reassigns meterHelper to the meter function at that path, or to "No Function" when
  /// ClearContext refuses the path's regularity. The meter's display values and prepare data are
  /// then passed through this function. pathHelper is connected on a thread-pool thread, not in the
  /// constructor.
  /// </summary>
  public class ReferenceTypeRegistryTree : DisableableAssignerFunction
  {
    /// <summary>
    /// One trace source shared by all instances and subclasses.
    /// </summary>
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("PathForwardingDisplayFunction", true);
    private string meterFunctionName;

    private string pathFunctionName;
    private AutoEventAssignerControl pathHelper;

    /// <summary>
    /// Reassigned on every accepted path change, whereas pathHelper is assigned once.
    /// </summary>
    private AutoEventAssignerControl meterHelper;
    public ReferenceTypeRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string pathFunctionName, string meterFunctionName, DisplayAs displayAs) : base(name, regularity, regular, index, displayAs, null)
    {
      this.meterFunctionName = meterFunctionName;
      this.pathFunctionName = pathFunctionName;

      this.pathHelper = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.AllClient);
      this.pathHelper.DisplayChanged += this.OnPathDisplayChanged;

      this.meterHelper = new AutoEventAssignerControl(name + "_Meter_HelperCtrl", AssignerRegularity.AllClient);
      this.meterHelper.PrepareChanged += this.OnMeterPrepareChanged;
      this.meterHelper.DisplayChanged += this.OnMeterDisplayChanged;

      // don't wait in ctor
      ThreadPool.QueueUserWorkItem(this.ConnectPathHelper);
    }

    /// <summary>
    /// Runs on a thread-pool thread and does not use state. The finally block pairs
    /// DisconnectDialog with the SplitStore call, whether or not the assignment throws.
    /// </summary>
    private void ConnectPathHelper(object state)
    {
      try
      {
        // wait for run
        Utils.StoreEventArgsStubLoader.SplitStore("FunctionConnect");
        // pathHelper is assigned on the internal Opc network, at regular 0 and index 0.
        Assigner.TheAssigner.AssignByName(this.pathHelper, this.pathFunctionName, AssignerRegularity.Opc, 0, 0, AssignerFunctionLocation.Internal);
      }
      catch (Exception ex)
      {
        // Exceptions are logged, not rethrown, because an unhandled exception on a thread-pool
        // thread ends the .NET process.
        trace.TraceEvent(TraceEventType.Error, 0, "PathForwardingDisplayFunction: {0}", ex);
      }
      finally
      {
        Utils.StoreEventArgsStubLoader.DisconnectDialog();
      }
    }
    private void OnPathDisplayChanged(object sender, ValueEventArgs e)
    {
      // handle the controller input
      RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;

      // Events that are not path values, or that carry the default regularity, are ignored, so
      // meterHelper stays on whatever it was last assigned to.
      if (path != null && path.Regularity != default(AssignerRegularity))
      {
        if (this.ClearContext(path.Regularity))
        {
          // The meter is assigned at the path's regularity and regular, with index 0, in any
          // location.
          Assigner.TheAssigner.AssignByName(this.meterHelper, this.meterFunctionName, path.Regularity, path.Regular, 0, AssignerFunctionLocation.Any);
        }
        else
        {
          // For a refused regularity, meterHelper is assigned to "No Function" with None
          // regularity, instead of being left on the previous path's meter.
          Assigner.TheAssigner.AssignByName(this.meterHelper, "No Function", AssignerRegularity.None, 0, 0, AssignerFunctionLocation.None);
        }
      }
    }

    // pass alerts to the display
    private void OnMeterDisplayChanged(object sender, ValueEventArgs e)
    {
      this.SendToDisplays(e);
    }

    // adopt the whole group's prepare data and prepare ourselves and subfunctions accordingly
    private void OnMeterPrepareChanged(object sender, PrepareEventArgs e)
    {
      // Stores a Clone of the meter's prepare data, then collates and sends prepare data for all
      // controls.
      this.PrepareData = (PrepareEventArgs)e.Clone();
      this.PrepareAllControls(AssignableFunction.PrepareDisplayAction.CollateAndSend);
    }

    protected override void Input(ValueEventArgs e)
    {
      // Don't accept inputs
    }

    // A redundant guard to keep from overloading the controller
    protected virtual bool ClearContext(AssignerRegularity regularity)
    {
      return true;
    }
  }
  /// <summary>
  /// Fixes the meter function name to "Meter" and the display to a ballistic meter, and refuses
  /// MainClient paths.
  /// </summary>
  public class DeploymentQueueRegistryTree : ReferenceTypeRegistryTree
  {
    public DeploymentQueueRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string pathFunctionName) : base(name, regularity, regular, index, pathFunctionName, "Meter", DisplayAs.MeterBallistic)
    {
    }

    protected override bool ClearContext(AssignerRegularity regularity)
    {
      // A MainClient path returns false, so the meter helper is assigned to "No Function".
      return regularity != AssignerRegularity.MainClient;
    }
  }
  public class ControlLoaderRegistryTree : ReferenceTypeRegistryTree
  {
    public ControlLoaderRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string pathFunctionName, string meterFunctionName, DisplayAs displayAs) : base(name, regularity, regular, index, pathFunctionName, meterFunctionName, displayAs)
    {
    }

    /// <summary>
    /// Accepts a path only when ImageEditorStubLoader.ConnectDockingPane returns true for its
    /// regularity.
    /// </summary>
    protected override bool ClearContext(AssignerRegularity regularity)
    {
      return PRIRORA.UIConfig.ImageEditorStubLoader.ConnectDockingPane(regularity);
    }
  }
  public class ClientContextRegistryTree : ReferenceTypeRegistryTree
  {
    public ClientContextRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string pathFunctionName, string meterFunctionName, DisplayAs displayAs) : base(name, regularity, regular, index, pathFunctionName, meterFunctionName, displayAs)
    {
    }

    /// <summary>
    /// Accepts a path only when ImageEditorStubLoader.DisableDrive returns true for its regularity.
    /// </summary>
    protected override bool ClearContext(AssignerRegularity regularity)
    {
      return PRIRORA.UIConfig.ImageEditorStubLoader.DisableDrive(regularity);
    }
  }
  public class ProcessSiteRegistryTree : ReferenceTypeRegistryTree
  {
    public ProcessSiteRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string pathFunctionName, string meterFunctionName, DisplayAs displayAs) : base(name, regularity, regular, index, pathFunctionName, meterFunctionName, displayAs)
    {
    }

    /// <summary>
    /// Accepts a path only when ImageEditorStubLoader.UpdateServer returns true for its regularity.
    /// </summary>
    protected override bool ClearContext(AssignerRegularity regularity)
    {
      return PRIRORA.UIConfig.ImageEditorStubLoader.UpdateServer(regularity);
    }
  }
  /// <summary>
  /// Adds nothing to DeploymentQueueRegistryTree, so it behaves the same under another type name.
  /// </summary>
  public class ProjectContextRegistryTree : DeploymentQueueRegistryTree
  {
    public ProjectContextRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string pathFunctionName) : base(name, regularity, regular, index, pathFunctionName)
    {
    }
  }
  /// <summary>
  /// Adds nothing to DeploymentQueueRegistryTree, so it behaves the same under another type name.
  /// </summary>
  public class VectorSetRegistryTree : DeploymentQueueRegistryTree
  {
    public VectorSetRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string pathFunctionName) : base(name, regularity, regular, index, pathFunctionName)
    {
    }
  }
  /// <summary>
  /// Records the latest path reported by the "MasterFaderPath" function. On each On press it looks
  /// up that path and calls ListCommandAndTestStream(true) on it.
  /// </summary>
  public class DialogScopeRegistryTree : AssignerFunction
  {
    private int pathRegular;

    /// <summary>
    /// Holds its default value until the first path event, and Input treats the default as no path
    /// yet.
    /// </summary>
    private AssignerRegularity pathRegularity;

    public DialogScopeRegistryTree(string name, AssignerRegularity regularity, int regular, int index = 0) : base(name, regularity, regular, index, DisplayAs.MovingFader, null)
    {
      // Every instance uses the same helper name but passes its own regularity, regular and index.
      EventAssignerControl helper = new EventAssignerControl("SelectMasterFaderPathFn.Helper", regularity, regular, index);
      helper.DisplayChanged += this.OnPathDisplayChanged;

      // Use an internal network for data as we're setting up a connection on the main network
      Assigner.TheAssigner.AssignByName(helper, "MasterFaderPath", AssignerRegularity.Opc, 0, 0, AssignerFunctionLocation.Internal);
    }

    private void OnPathDisplayChanged(object sender, ValueEventArgs e)
    {
      RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;
      // Other event types leave the last recorded path in place.
      if (path == null)
      {
        return;
      }

      this.pathRegular = path.Regular;
      this.pathRegularity = path.Regularity;
    }

    protected override void Input(ValueEventArgs e)
    {
      SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
      // A press does anything only when it is a switch On and a path has already been recorded.
      if (switchValue == null || switchValue.SwitchValue != SwitchEventType.On || this.pathRegularity == default(AssignerRegularity))
      {
        return;
      }

      // The lookup runs at press time, using whatever path was recorded last.
      LineLayoutRegistryTree path = NodeAttributeRegistryTree.RebuildImage().DisconnectDialog(this.pathRegularity, this.pathRegular);
      path.ListCommandAndTestStream(true);
    }
  }
  /// <summary>
  /// Behaves like DialogScopeRegistryTree, but follows the path reported by "FocusFaderPath".
  /// </summary>
  public class ConditionHelperRegistryTree : AssignerFunction
  {
    private int pathRegular;

    private AssignerRegularity pathRegularity;

    public ConditionHelperRegistryTree(string name, AssignerRegularity regularity, int regular, int index = 0) : base(name, regularity, regular, index, DisplayAs.MovingFader, null)
    {
      EventAssignerControl helper = new EventAssignerControl("SelectFocusFaderPathFn.Helper", regularity, regular, index);
      helper.DisplayChanged += this.OnPathDisplayChanged;

      // Uses the same internal Opc network as the master fader version.
      Assigner.TheAssigner.AssignByName(helper, "FocusFaderPath", AssignerRegularity.Opc, 0, 0, AssignerFunctionLocation.Internal);
    }

    private void OnPathDisplayChanged(object sender, ValueEventArgs e)
    {
      RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;
      if (path == null)
      {
        return;
      }

      this.pathRegular = path.Regular;
      this.pathRegularity = path.Regularity;
    }

    protected override void Input(ValueEventArgs e)
    {
      SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
      if (switchValue == null || switchValue.SwitchValue != SwitchEventType.On || this.pathRegularity == default(AssignerRegularity))
      {
        return;
      }

      LineLayoutRegistryTree path = NodeAttributeRegistryTree.RebuildImage().DisconnectDialog(this.pathRegularity, this.pathRegular);
      path.ListCommandAndTestStream(true);
    }
  }
  /// <summary>
  /// An LED that is lit while the function named functionName plus " Route Names" reports a
  /// non-empty list or text; for functionName "Aux", the helper is assigned to "Aux Route Names".
  /// </summary>
  public class OptionsStackRegistryTree : AssignerFunction
  {
    private AutoEventAssignerControl helperControl;

    public OptionsStackRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string functionName, LedColourType ledColour = LedColourType.Green) : base(name, regularity, regular, index, DisplayAs.Led, LedValueEventArgs.Off, InputValidity.ValidOffline, OutputValidity.NotValidOffline, DisplayUnits.Percent, ledColour)
    {
      this.helperControl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.AllClient);
      this.helperControl.DisplayChanged += this.OnHelperDisplayChanged;

      Assigner.TheAssigner.AssignByName(this.helperControl, functionName + " Route Names", regularity, regular, index, AssignerFunctionLocation.Any);
    }

    private void OnHelperDisplayChanged(object sender, ValueEventArgs e)
    {
      this.SendToDisplays(ToLedValue(e));
    }

    /// <summary>
    /// A string list lights the LED only when it is non-null with at least one entry, and text
    /// lights it only when it is neither null nor empty. Every other value type gives Off.
    /// </summary>
    private static LedValueEventArgs ToLedValue(ValueEventArgs value)
    {
      StringListValueEventArgs stringList = value as StringListValueEventArgs;
      if (stringList != null)
      {
        List<string> strings = stringList.StringListValue;
        if (strings != null && strings.Count != 0)
        {
          return LedValueEventArgs.On;
        }
        return LedValueEventArgs.Off;
      }
      else
      {
        TextValueEventArgs text = value as TextValueEventArgs;
        if (text != null)
        {
          if (!string.IsNullOrEmpty(text.TxtValue))
          {
            return LedValueEventArgs.On;
          }
          return LedValueEventArgs.Off;
        }
      }
      return LedValueEventArgs.Off;
    }

    protected override void Input(ValueEventArgs e)
    {
      // do nothing
    }
  }
  /// <summary>
  /// A fader whose travel and scaled ranges are both 0 to 0.1. It ignores input and is valid
  /// offline for both input and output.
  /// </summary>
  public class RegistryRegistryTree : AssignerFunction
  {
    public RegistryRegistryTree(string name, AssignerRegularity regularity, int regular, int index, LedColourType ledColour) : base(name, regularity, regular, index, DisplayAs.Fader, new RealValueEventArgs(0), InputValidity.ValidOffline, OutputValidity.ValidOffline, DisplayUnits.Percent, ledColour)
    {
    }

    protected override void Input(ValueEventArgs e)
    {
      // do nothing
    }

    protected override void CollatePrepareData()
    {
      if (this.PrepareData == null)
      {
        this.PrepareData = new RealPrepareEventArgs();
      }

      // An `as` cast, so later lines assume PrepareData is a RealPrepareEventArgs.
      RealPrepareEventArgs prepareData = this.PrepareData as RealPrepareEventArgs;
      prepareData.TravelMin = prepareData.ScaledMin = 0;
      prepareData.TravelMax = prepareData.ScaledMax = 0.1;

      base.CollatePrepareData();
    }
  }
  public class DatabaseTokenRegistryTree : AssignerFunction
  {
    /// <summary>
    /// A fixed function named "Zero", with None regularity, regular 0, index 0 and an initial
    /// integer value of 0.
    /// </summary>
    public DatabaseTokenRegistryTree() : base("Zero", AssignerRegularity.None, 0, 0, DisplayAs.SwitchLed, new IntValueEventArgs(0), InputValidity.ValidOffline, OutputValidity.NotValidOffline, DisplayUnits.Percent, LedColourType.Green)
    {
    }

    protected override void Input(ValueEventArgs e)
    {
      // do nothing
    }
  }

  // used to manage presets output
  public class OutlineInvokerRegistryTree : AssignerFunction
  {
    /// <summary>
    /// A fixed function named "ZeroIntList", with None regularity and an empty integer list as its
    /// initial value; it ignores input.
    /// </summary>
    public OutlineInvokerRegistryTree() : base("ZeroIntList", AssignerRegularity.None, 0, 0, DisplayAs.MovingFader, new IntListValueEventArgs(new List<int>()), InputValidity.ValidOffline, OutputValidity.NotValidOffline, DisplayUnits.Percent, LedColourType.Green)
    {
    }

    protected override void Input(ValueEventArgs e)
    {
      // do nothing
    }
  }
  /// <summary>
  /// A tap-tempo key. Latch presses feed the tap timer, On lights the LED and sends the tapped
  /// tempo to the helper's function if one exists, and Off darkens the LED and clears the tempo.
  /// The helper's prepare data sets the colour and validity and gives the timer its range.
  /// </summary>
  public class PaneTokenRegistryTree : AssignerFunction
  {
    private readonly AutoEventAssignerControl helperControl;
    private readonly TempoTapTimer tapTimer;

    /// <summary>
    /// Null until the first Latch tap, and set back to null by each Off.
    /// </summary>
    private RealValueEventArgs tappedTempo;
    public PaneTokenRegistryTree(string name, AssignerRegularity regularity, int regular, int index, string[] legends, string functionName, AssignerFunctionLocation location) : base(name, regularity, regular, index, DisplayAs.Led, LedValueEventArgs.Off, InputValidity.ValidOffline, OutputValidity.ValidOffline, DisplayUnits.Percent, LedColourType.Green)
    {
      this.AddLegends(legends);

      this.tapTimer = new TempoTapTimer();
      this.helperControl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.AllClient);
      this.helperControl.PrepareChanged += this.OnHelperPrepareChanged;

      Assigner.TheAssigner.AssignByName(this.helperControl, functionName, regularity, regular, index, location);
    }

    private void OnHelperPrepareChanged(object sender, PrepareEventArgs e)
    {
      // change input & output valid ranges on the fly
      this.SetBaseColour(e.BaseColour);

      // The input validity of the prepare data sets both validities: NotValidOffline makes both
      // not valid offline, and any other input validity makes both valid offline. e's output
      // validity is not read.
      if (e.InputValid == InputValidity.NotValidOffline)
      {
        this.SetInputValidity(InputValidity.NotValidOffline);
        this.SetOutputValidity(OutputValidity.NotValidOffline);
      }
      else
      {
        this.SetInputValidity(InputValidity.ValidOffline);
        this.SetOutputValidity(OutputValidity.ValidOffline);
      }

      RealPrepareEventArgs realPrepare = e as RealPrepareEventArgs;
      if (realPrepare != null)
      {
        // Prepare data that is not real-valued leaves the timer as it was.
        this.tapTimer.HandlePrepareData(realPrepare);
      }
    }
    protected override void Input(ValueEventArgs e)
    {
      SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
      if (switchValue == null)
      {
        return;
      }

      switch (switchValue.SwitchValue)
      {
        case SwitchEventType.Latch:
          // Each tap replaces the stored tempo with the timer's latest result.
          this.tappedTempo = this.tapTimer.TapInput();
          break;

        case SwitchEventType.On:
          this.SendToDisplays(LedValueEventArgs.On);
          // Read once into a local, so the null check and the send use the same reference.
          RealValueEventArgs tempo = this.tappedTempo;
          if (tempo != null)
          {
            this.helperControl.Send(tempo);
          }

          break;

        case SwitchEventType.Off:
          this.SendToDisplays(LedValueEventArgs.Off);
          // Cleared on release, so a later On without new taps sends no tempo.
          this.tappedTempo = null;
          break;

        default:
          break;
      }
    }
  }
}
