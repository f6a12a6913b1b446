using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {
  /// <summary>
  /// This class provides a "group selection function", which is a function (such as a 
  /// Logical Operator function) which is a member of a group of functions, of which only
  /// one member function can be on at any one time.
  /// </summary>
  public class TextFileTable : AssignerFunction {
    private static readonly SeverityTraceSource _logger = new SeverityTraceSource("GroupSelectionFunction", true);
    private static readonly LedValueEventArgs _ledOff = new LedValueEventArgs(LedStatus.Off);
    private static readonly LedValueEventArgs _ledOn = new LedValueEventArgs(LedStatus.On);

    private static readonly LedValueEventArgs _disabledDisplay = _ledOff;
    /// <summary>
    /// Despite the name this carries an On switch value, so feeding it to Input takes the lighting
    /// path.
    /// </summary>
    private static readonly SwitchValueEventArgs _inputOffEvent = new SwitchValueEventArgs(SwitchEventType.On);

    /// <summary>
    /// Keyed by the id hash; a second function with the same id makes Dictionary.Add throw in the
    /// constructor.
    /// </summary>
    private static readonly Dictionary<ulong, TextFileTable> _collections = new Dictionary<ulong, TextFileTable>();
    /// <summary>
    /// Holds the members flagged as first; IncreaseAddin lights them once and then sets the list to
    /// null.
    /// </summary>
    private static List<TextFileTable> _instanceFunctions = new List<TextFileTable>();
    private readonly DirectoryStream _asynch;
    private readonly ResourceStream _martian;
    private LedValueEventArgs _displayData;
    private readonly bool _isDefaultMember;

    #region Construction
    /// <summary>
    /// The diagnostic menu is registered once, when the type is first used.
    /// </summary>
    static TextFileTable() {
      DisconnectEditor();
    }

    public TextFileTable(string name,
                        AssignerRegularity regularity, int regular, int index,
                        string[] legends,
                        ResourceStream parentGroup,
                        LedColourType functionColour = LedColourType.Inherit, bool isFirstMember = false, bool isDefaultMember = false)
      : base(name, regularity, regular, index,
            DisplayAs.LedAndSwitch,
            _disabledDisplay,
            InputValidity.Required, OutputValidity.SetByInput,
            DisplayUnits.Ids,
            functionColour) {
      AddLegends(legends);
      _asynch = new DirectoryStream();
      _isDefaultMember = isDefaultMember;
      _displayData = _disabledDisplay;
      if (parentGroup != null) {
        _martian = parentGroup;
        parentGroup.ReduceSelection(this);
      }
      // Registered before the constructor ends so diagnostic commands can find it by id.
      _collections.Add(Id.HashU64, this);
      if (isFirstMember) _instanceFunctions.Add(this);
    }

    public TextFileTable(FunctionId functionId,
                        string[] legends,
                        ResourceStream parentGroup,
                        bool isFirstMember = false, bool isDefaultMember = false)
      : this(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index,
            legends, parentGroup,
            LedColourType.Inherit, isFirstMember, isDefaultMember) {
    }
    #endregion //Construction

    #region Properties

    /// <summary>
    /// Gets the object used to specify and activate swaps.
    /// </summary>
    public DirectoryStream AllocateSelection {
      get { return _asynch; }
    }
    #endregion //Properties

    /// <summary>
    /// Forces on the select function and turns off related functions.
    /// </summary>
    /// <param name="e">The value event args.</param>
    protected override void Input(ValueEventArgs e) {
      var switchEvent = e as SwitchValueEventArgs;
      if (switchEvent != null) {
        // Only a lit default member turns an Off press into lighting the group's
        // select-on-switch-off function; that path doesn't touch this member's own LED or swaps.
        if (_isDefaultMember && _displayData.LedStatus != LedStatus.Off && switchEvent.SwitchValue == SwitchEventType.Off) {
          // It's a switch off event on a lit member of a group with a default function.
          var defaultFunction = _martian.SelectOnSwitchOffFunction;
          // It should be the case that we always have a reference to the single
          // function in the group that can get the off event.
          if (defaultFunction != null) {
            defaultFunction.Input(_inputOffEvent);
          }
        } else if (switchEvent.SwitchValue == SwitchEventType.Off || switchEvent.SwitchValue == SwitchEventType.On) {
          _displayData = _ledOn;
          SendToDisplays(_displayData);
          if (_martian != null) {
            // Switch off all the other functions in the same group
            // as this one.
            _martian.PublishClient(this);
          }
          // Swaps are applied after the others are turned off, so the last pressed member's groups
          // are the ones in place.
          _asynch.BatchBuildTemplate();
        }
      } else {
        _logger.TraceEvent(TraceEventType.Error,
                           0,
                           "Ignoring input of type {0}", e.GetType());
      }
    }

    /// <summary>
    /// Switch off the controls of GroupSelectionFunction.
    /// </summary>
    public void ReplaceComponent() {
      _displayData = _ledOff;
      SendToDisplays(_displayData);
    }

    /// <summary>
    /// Lights each first member so the group starts in a known state; a second call would throw on
    /// the null list.
    /// </summary>
    public static void IncreaseAddin() {
      foreach (var instance in _instanceFunctions) {
        instance.Input(_inputOffEvent);
      }
      _instanceFunctions = null;
    }

    #region Diagnostic commands

    private static void DisconnectEditor() {
      var treeSite = Singleton<PackageQueue>.Instance.GroupCmdLevel;
      // SELection is set to 3 characters to make this similar
      // to standard commands in how they take exactly 3
      // characters min abbreviation.
      var groupSelectionFunctionMenu = new DatabaseSite("SELection", "GroupSelectionFunction diagnostics");
      groupSelectionFunctionMenu.SelectIcon(new ToolbarOptions("SHOW", "Show info on a GroupSelectionFunction", ProcessPackage,
                                                           new StubInfo("name",
                                                                 "The name of the FunctionGroup"),
                                                           new StubInfo("regularity",
                                                                 "The regularity of the FunctionGroup"),
                                                           new StubInfo("regular",
                                                                 "The regularity of the FunctionGroup"),
                                                           new StubInfo("index",
                                                                 "The regularity of the FunctionGroup")));

      groupSelectionFunctionMenu.SelectIcon(new ToolbarOptions("FIRE",
                                              "Swap a GroupSelectionFunction's groups as if user has pressed it.",
                                              UpdatePackage,
                                              new StubInfo("name",
                                                    "The name of the FunctionGroup"),
                                              new StubInfo("regularity",
                                                    "The regularity of the FunctionGroup"),
                                              new StubInfo("regular",
                                                    "The regularity of the FunctionGroup"),
                                              new StubInfo("index",
                                                    "The regularity of the FunctionGroup")));
      treeSite.SelectIcon(groupSelectionFunctionMenu);
    }

    /// <summary>
    /// Finds the GroupSelectionFunction identified by the command's parameters.
    /// </summary>
    /// <returns>The function if found, null otherwise.</returns>
    private static TextFileTable EnableOptions(PluginTable window) {
      var returnValue = default(TextFileTable);
      var name = default(string);
      var regularity = default(AssignerRegularity);
      var regular = default(int);
      var index = default(int);
      // All four parameters must parse; if any fails, null is returned with no message.
      if (window.ExitXmlFile("name", out name)
         && window.SearchComponent("regularity", out regularity)
         && window.ShowDevice("regular", out regular)
         && window.ShowDevice("index", out index)) {
        var fid = new FunctionId(name, regularity, regular, index);
        var controlFound = default(TextFileTable);
        if (_collections.TryGetValue(fid.HashU64, out controlFound)) {
          returnValue = controlFound;
        } else {
          System.Console.WriteLine("Failed to find GroupSelectionFunction {0}", fid);
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Shows the swaps held by the GroupSelectionFunction identified by the command's parameters.
    /// </summary>
    private static void ProcessPackage(PluginTable window) {
      var groupSelectionFunction = EnableOptions(window);
      if (groupSelectionFunction != default(TextFileTable)) {
        System.Console.WriteLine("GroupSelectionFunction {0} contains swapper:", groupSelectionFunction.Id);
        groupSelectionFunction.AllocateSelection.SearchComponent();
      }
    }

    /// <summary>
    /// Applies the GroupSelectionFunction identified by the command's parameters
    /// as if it had been pressed.
    /// </summary>
    private static void UpdatePackage(PluginTable window) {
      var groupSelectionFunction = EnableOptions(window);
      if (groupSelectionFunction != default(TextFileTable)) {
        System.Console.WriteLine("GroupSelectionFunction {0} being applied.", groupSelectionFunction.Id);
        // Goes through the normal press path, so the group's other members are also turned off.
        groupSelectionFunction.Input(_inputOffEvent);
      }
    }
    #endregion //Diagnostic commands
  }
}
