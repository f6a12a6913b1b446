using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
  /// <summary>
  /// A GroupSelectionFunction is an <see cref="AssignerFunction">AssignerFunction</see> that, when its
  /// switch is pressed, lights its LED, deactivates the other GroupSelectionFunctions of its
  /// <see cref="SelectionSettings"/> and swaps the function groups held by its <see cref="QueueEditor"/>.
  /// </summary>
  public class MenuToken : AssignerFunction
  {
    /// <summary>
    /// Tracing
    /// </summary>
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("GroupSelectionFunction", true);

    /// <summary>
    /// Initial value of every GroupSelectionFunction.
    /// </summary>
    private static readonly LedValueEventArgs InitialValue = LedValueEventArgs.Off;

    /// <summary>
    /// Collection to hold all GroupSelectionFunctions for the diagnostics commands.
    /// </summary>
    private static readonly Dictionary<ulong, MenuToken> functionsById = new Dictionary<ulong, MenuToken>();

    /// <summary>
    /// Temporary list to select on switch on straight away.
    /// </summary>
    private static List<MenuToken> selectOnSwitchOn = new List<MenuToken>();

    /// <summary>
    /// Swapper that belongs to this instance.
    /// </summary>
    private readonly QueueEditor swapper;

    /// <summary>
    /// Selection settings that I belong to.
    /// </summary>
    private readonly SelectionSettings selectionSettings;
    /// <summary>
    /// Last LED value sent to the displays; Input and AttachNodeAndTestStream read it to tell
    /// whether this function is lit.
    /// </summary>
    private LedValueEventArgs currentValue;

    /// <summary>
    /// If True, pressing this GroupSelectionFunction while it is lit selects the
    /// SelectOnSwitchOff function instead.
    /// </summary>
    private readonly bool reselectSelectsSwitchOff;

    /// <summary>
    /// Static initializer.
    /// </summary>
    static MenuToken()
    {
      // Runs once per process, before the first instance is created, so the SELection commands are
      // registered only once.
      RegisterCommands();
    }

    /// <summary>
    /// Also creates its QueueEditor
    /// </summary>
    /// <param name="name"></param>
    /// <param name="regularity"></param>
    /// <param name="regular"></param>
    /// <param name="index"></param>
    /// <param name="legends"></param>
    /// <param name="selectionSettings"></param>
    /// <param name="baseColour"></param>
    /// <param name="selectOnSwitchOnFlag">True to select this function when <see cref="EnableDeviceAndTestStream"/> is called.</param>
    /// <param name="reselectSelectsSwitchOff">True to select the SelectOnSwitchOff function when pressed while lit.</param>
    public MenuToken(string name, AssignerRegularity regularity, int regular,
      int index, string[] legends, SelectionSettings selectionSettings,
      LedColourType baseColour = LedColourType.Transparent, bool selectOnSwitchOnFlag = false, bool reselectSelectsSwitchOff = false)
      : base(name, regularity, regular, index, DisplayAs.Interface, InitialValue, InputValidity.Prepared,
        OutputValidity.Prepared, DisplayUnits.Led, baseColour, true)
    {
      AddLegends(legends);
      this.swapper = new QueueEditor();
      this.reselectSelectsSwitchOff = reselectSelectsSwitchOff;
      this.currentValue = InitialValue;
      if (selectionSettings != null)
      {
        this.selectionSettings = selectionSettings;
        selectionSettings.DetachBookmark(this);
      }
      // Dictionary.Add throws on a duplicate key, so two functions at the same location cannot
      // both be created.
      functionsById.Add(Id.HashU64, this);

      if (selectOnSwitchOnFlag)
      {
        selectOnSwitchOn.Add(this);
      }
    }

    /// <summary>
    /// Constructor that takes a <see cref="FunctionId">FunctionId</see> as means of specifying Location.
    /// </summary>
    /// <param name="functionId"></param>
    /// <param name="legends"></param>
    /// <param name="selectionSettings">Settings.  Can be null.</param>
    /// <param name="selectOnSwitchOnFlag">True to select this function when <see cref="EnableDeviceAndTestStream"/> is called.</param>
    /// <param name="reselectSelectsSwitchOff">True to select the SelectOnSwitchOff function when pressed while lit.</param>
    public MenuToken(FunctionId functionId,
      string[] legends,
      SelectionSettings selectionSettings,
      bool selectOnSwitchOnFlag = false,
      bool reselectSelectsSwitchOff = false)
      : this(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, legends, selectionSettings, LedColourType.Transparent, selectOnSwitchOnFlag, reselectSelectsSwitchOff)
    {
    }

    /// <summary>
    /// Property so test can get access to the underlying QueueEditor
    /// </summary>
    public QueueEditor BatchBuildRegistryAndTestStream
    {
      get { return swapper; }
    }

    /// <summary>
    /// Respond to a switch input by selecting this function: its LED is lit, the other functions
    /// of its selection settings are deactivated and its function groups are swapped.  If this
    /// function is already lit and is set to do so, the press selects the SelectOnSwitchOff
    /// function instead.  Other inputs are ignored.
    /// </summary>
    /// <param name="e"></param>
    protected override void Input(ValueEventArgs e)
    {
      SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
      if (switchValue != null)
      {
        // Only an On press while lit and marked for reselection goes to the SelectOnSwitchOff
        // function; a Toggle still reselects this one.
        if (reselectSelectsSwitchOff && currentValue.LedStatus != LedStatus.Off && switchValue.SwitchValue == SwitchEventType.On)
        {
          // selectionSettings may be null if none was passed to the constructor, and there is
          // then no SelectOnSwitchOff function.
          MenuToken switchOffFunction = selectionSettings != null ? selectionSettings.SelectOnSwitchOffFunction : null;
          if (switchOffFunction != null)
          {
            // The target function handles this as its own press: it lights, turns off its siblings
            // and swaps its groups.
            switchOffFunction.Input(SwitchValueEventArgs.On);
          }
        }
        else if (switchValue.SwitchValue == SwitchEventType.On || switchValue.SwitchValue == SwitchEventType.Toggle)
        {
          // The LED is lit before the siblings are turned off, and the groups are swapped after
          // both.
          currentValue = LedValueEventArgs.On;
          SendToDisplays(currentValue);
          if (selectionSettings != null)
          {
            selectionSettings.JoinAspect(this);
          }
          swapper.UnregisterEditor();
        }
      }
      else
      {
        TraceSource.TraceEvent(TraceEventType.Warning, 0, "Ignoring input of type {0}", e.GetType());
      }
    }

    /// <summary>
    /// Deactivates the GroupSelectionFunction.
    /// </summary>
    public void AttachNodeAndTestStream()
    {
      // Skips sending to the displays when the function is already off.
      if (LedValueEventArgs.Off.Equals(currentValue))
      {
        return;
      }
      currentValue = LedValueEventArgs.Off;
      SendToDisplays(currentValue);
    }

    /// <summary>
    /// Selects the GroupSelectionFunctions that were created to be selected on switch on.
    /// </summary>
    public static void EnableDeviceAndTestStream()
    {
      foreach (var function in selectOnSwitchOn)
      {
        function.Input(SwitchValueEventArgs.On);
      }
      // The list is cleared, so a second call selects only functions created since the first.
      selectOnSwitchOn.Clear();
    }

    private static void RegisterCommands()
    {
      PRIRORA.CmdInterp.SymbolScope groupLevel = Singleton<MenuService>.Instance.GroupCmdLevel;
      PRIRORA.CmdInterp.SymbolScope diagnostics = new PRIRORA.CmdInterp.SymbolScope("SELection", "GroupSelectionFunction diagnostics");
      diagnostics.HideMethod(new TeltanexScope("SHOW", "Show info on a GroupSelectionFunction", ShowFunction,
        new ComponentCollection("name", "The name of the FunctionGroup"),
        new ComponentCollection("regularity", "The regularity of the FunctionGroup"),
        new ComponentCollection("regular", "The regularity of the FunctionGroup"),
        new ComponentCollection("index", "The regularity of the FunctionGroup"))
        );
      diagnostics.HideMethod(new TeltanexScope("FIRE", "Swap a GroupSelectionFunction's groups as if user has pressed it.", FireFunction,
        new ComponentCollection("name", "The name of the FunctionGroup"),
        new ComponentCollection("regularity", "The regularity of the FunctionGroup"),
        new ComponentCollection("regular", "The regularity of the FunctionGroup"),
        new ComponentCollection("index", "The regularity of the FunctionGroup"))
        );
      groupLevel.HideMethod(diagnostics);
    }

    /// <summary>
    /// Returns null unless all four arguments parse and a function exists at that location; a
    /// failed lookup is printed to the console.
    /// </summary>
    private static MenuToken FindFunction(IconDesigner args)
    {
      MenuToken function = null;
      string name;
      AssignerRegularity regularity;
      int regular;
      int index;
      if (args.QuoteOptions("name", out name) && args.NavigateSolution("regularity", out regularity)
        && args.DisconnectDialog("regular", out regular) && args.DisconnectDialog("index", out index))
      {
        FunctionId functionId = new FunctionId(name, regularity, regular, index);
        if (functionsById.TryGetValue(functionId.HashU64, out function))
        {
          return function;
        }
        Console.WriteLine("Failed to find GroupSelectionFunction {0}", functionId);
      }
      return null;
    }

    private static void ShowFunction(IconDesigner args)
    {
      MenuToken function = FindFunction(args);
      if (function != null)
      {
        Console.WriteLine("GroupSelectionFunction {0} contains swapper:", function.Id);
        function.BatchBuildRegistryAndTestStream.NavigateSolution();
      }
    }

    private static void FireFunction(IconDesigner args)
    {
      MenuToken function = FindFunction(args);
      if (function != null)
      {
        Console.WriteLine("GroupSelectionFunction {0} being applied.", function.Id);
        function.Input(SwitchValueEventArgs.On);
      }
    }
  }
}
