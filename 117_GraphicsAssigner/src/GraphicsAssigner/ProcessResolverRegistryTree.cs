/*
 * Drives console swap controls: per-bank soft keys that switch between an original and a swapped
 * layer, a global swap-mode selector, and a singleton that pairs tiles and lights their switches.
 * Pressing a tile switch passes the request to the singleton, which enables and lights the
 * switches on that screen side, updates the partner map and raises its event. Every swap-key
 * controller is kept in a static list, so the all-tiles key can push one swap state to all of
 * them. A change to the mode display points each bank's menu swap point at either the tile swap
 * group or the bank swap group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.MiscAssignerArgs.PictureArguments;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
  public class ProcessResolverRegistryTree : AssignerFunction
  {
    /// <summary>
    /// The function name is the group id's string form followed by a fixed suffix, and the key is
    /// shown as a non-overridable soft key.
    /// </summary>
    public ProcessResolverRegistryTree(SoftKeyGroupId softKeyGroupId, int regular)
      : base(softKeyGroupId + "_SoftKeysRenameUpdate", AssignerRegularity.SoftKey, 0, regular, DisplayAs.NotOverridableSoftSoftkey, null, InputValidity.SsdMandatory, OutputValidity.HardMandatory, DisplayUnits.Lamps, LedColourType.None, true)
    {
    }

    /// <summary>
    /// Every input is ignored; the function exists only to be assigned and displayed.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
    }
  }

  internal static class TeltanexSerializerRegistryTree
  {
    /// <summary>
    /// Tuple equality compares the values, so a newly built key matches a stored entry with the
    /// same regularity and regular; a missing entry gives an empty display instead of an exception.
    /// </summary>
    public static void ConnectWindow(this SoftKeyFunctionMenuItem menuItem, Dictionary<Tuple<AssignerRegularity, int>, string> contextDisplays)
    {
      var listKey = Tuple.Create(menuItem.Regularity, menuItem.Regular);
      menuItem.ContextDisplay = contextDisplays.ContainsKey(listKey) ? contextDisplays[listKey] : string.Empty;
    }
  }

  public class CommandProviderRegistryTree
  {
    /// <summary>
    /// Every constructor adds its instance here, and SwapAllTiles goes through all of them.
    /// </summary>
    private static readonly List<CommandProviderRegistryTree> instances = new List<CommandProviderRegistryTree>();
    /// <summary>
    /// Locked red marks an active swap, locked green is sent once a swap target has been set, and
    /// off is shown otherwise.
    /// </summary>
    private static readonly LedValueEventArgs lockedGreenLed = new LedValueEventArgs(LedStatus.Green, LedColourType.Locked, LedColourType.None);
    private static readonly LedValueEventArgs lockedRedLed = new LedValueEventArgs(LedStatus.Red, LedColourType.Locked, LedColourType.None);
    private static readonly LedValueEventArgs offLed = LedValueEventArgs.Off;
    private readonly BookmarkEventArgsRegistryTree layerLoader;
    private readonly EventTriggerSwitchAssignerFunction swapBankFunction;
    private readonly OutlineCollectionRegistryTree swapAllTilesFunction;
    /// <summary>
    /// Holds the original and swapped layer id and bank regular, plus the IsSwapped flag that every
    /// method here reads or writes.
    /// </summary>
    private readonly SwapMetaData swapData;

    /// <summary>
    /// Builds the "SWAP" bank switch, which toggles this instance, and the all-tiles function,
    /// which applies one state to every instance; both start invalid until a target is set.
    /// </summary>
    public CommandProviderRegistryTree(BookmarkEventArgsRegistryTree layerLoader, int regular, ref SwapMetaData swapMetaData)
    {
      this.layerLoader = layerLoader;
      instances.Add(this);
      swapData = swapMetaData;
      swapBankFunction = new EventTriggerSwitchAssignerFunction("CallSwapBank", AssignerRegularity.ChanOnBank, regular, 0, new[] { "SWAP" },
        ToggleSwap, null, null, LedStatus.Off);
      swapAllTilesFunction = new OutlineCollectionRegistryTree("CallSwapAllTiles", AssignerRegularity.ChanOnBank, regular, 0)
      {
        PrintEditorAndTestStream = SwapAllTiles
      };
      SortForm(false);
    }

    private void ToggleSwap()
    {
      SetSwapped(!RebuildImage);
    }

    private void SwapAllTiles()
    {
      // This instance flips first, and its new state is then applied to every instance, including
      // itself. Instances already in that state return early in SetSwapped, so this one is not
      // reloaded twice. Example: this off and two others on/off gives this on, then only the off
      // one is switched on and loaded.
      ToggleSwap();
      foreach (var instance in instances)
      {
        instance.SetSwapped(RebuildImage);
      }
    }

    public void DisconnectDialog()
    {
      // A regular of -1 together with a null layer id means no swap target; IsSwapped itself is
      // left as it is.
      swapData.SwappedLayerId = null;
      swapData.SwappedBankRegular = -1;
      SortForm(false);
    }

    public void SortForm(bool enable)
    {
      if (enable)
      {
        // Enabling works only when a swap target layer exists; otherwise both functions stay
        // invalid even though enable is true.
        var validity = !string.IsNullOrEmpty(swapData.SwappedLayerId);
        swapBankFunction.SetValidity(validity);
        swapAllTilesFunction.SetValidity(validity);
      }
      else
      {
        swapBankFunction.SetValidity(false);
        swapAllTilesFunction.SetValidity(false);
      }

      // The LEDs are refreshed in both branches, so the lit state follows the flag whether or not
      // the keys are valid.
      UpdateDisplays();
    }

    private void UpdateDisplays()
    {
      // This overwrites any green LED sent by DisposeDirectory the next time displays are
      // refreshed.
      swapBankFunction.SendToDisplays(swapData.IsSwapped ? lockedRedLed : offLed);
      swapAllTilesFunction.SendToDisplays(swapData.IsSwapped ? lockedRedLed : offLed);
    }

    private void SetSwapped(bool swapped)
    {
      // The early return keeps a repeated request from reloading the same layer.
      if (swapped == swapData.IsSwapped)
        return;
      swapData.IsSwapped = swapped;
      UpdateDisplays();
      // Turning the swap on loads the swapped target, and turning it off loads the original.
      // Example: original "A"/2, swapped "B"/5, swapped set true gives FreeAddin("B", 5).
      var layerId = swapData.IsSwapped ? swapData.SwappedLayerId : swapData.OriginalLayerId;
      var regular = swapData.IsSwapped ? swapData.SwappedBankRegular : swapData.OriginalBankRegular;
      // With no layer id for the chosen side, only the flag and LEDs change.
      if (!string.IsNullOrEmpty(layerId))
      {
        layerLoader.FreeAddin(layerId, regular);
      }
    }

    /// <summary>
    /// Gets/Sets whether the swap is active
    /// </summary>
    public bool RebuildImage
    {
      get
      {
        return swapData.IsSwapped;
      }
      // Unlike SetSwapped, the setter loads no layer; it only stores the flag and refreshes the
      // LEDs.
      set
      {
        swapData.IsSwapped = value;

        UpdateDisplays();
      }
    }

    public void ResolveDockingPane()
    {
      UpdateDisplays();
    }

    public bool CheckMenuItem(string layerId, int bankRegular)
    {
      // Both the layer id and the bank must match the current swap target; the string comparison
      // is ordinal and case-sensitive.
      if (swapData.SwappedBankRegular != bankRegular || swapData.SwappedLayerId != layerId)
        return false;
      return true;
    }

    public void HideMethod(string layerId, int bankRegular)
    {
      // Only records the target used when the swap is turned off; nothing is loaded until
      // SetSwapped changes state.
      swapData.OriginalLayerId = layerId;
      swapData.OriginalBankRegular = bankRegular;
      UpdateDisplays();
    }

    public void ExtractBuilder(string layerId, int bankRegular)
    {
      swapData.SwappedLayerId = layerId;
      swapData.SwappedBankRegular = bankRegular;
      UpdateDisplays();
    }

    /// <summary>
    /// Sets the target and enables both keys, which refreshes the LEDs using the old flag. It then
    /// clears the flag without refreshing, and sends green last so that green is what the swap bank
    /// key shows.
    /// </summary>
    public void DisposeDirectory(string layerId, int bankRegular)
    {
      ExtractBuilder(layerId, bankRegular);
      SortForm(true);
      swapData.IsSwapped = false;
      swapBankFunction.SendToDisplays(lockedGreenLed);
    }
  }
  /// <summary>
  /// Holds the global swap mode and registers a soft key with three label lengths plus two further
  /// functions bound to this value.
  /// </summary>
  public class ContextEditorRegistryTree : GenericFunction.ReferenceContextRegistryTree<SwapMode>
  {
    private static readonly EnumValueEventArgs<SwapMode> fixedMode = new EnumValueEventArgs<SwapMode>(SwapMode.Fixed);
    private static readonly EnumValueEventArgs<SwapMode> fromRemoteMode = new EnumValueEventArgs<SwapMode>(SwapMode.FromRemote);
    /// <summary>
    /// Chosen once when the type is initialised: broadcast-family consoles default to FromRemote
    /// and all others to Fixed.
    /// </summary>
    private static readonly EnumValueEventArgs<SwapMode> defaultMode = Options.Options.IsBroadcastFamily ? fromRemoteMode : fixedMode;
    public ContextEditorRegistryTree(string name, AssignerRegularity regularity, int regular, int index)
      : base(defaultMode, null)
    {
      PrintFunction(new ResourceTreeRegistryTree<SwapMode>(name, regularity, regular, index, new[] { "SwpM", "SwpMde", "Swap Mode" }, this, DisplayAs.SoftKey),
        new CommandServiceRegistryTree(this),
        new ToolboxOptionsRegistryTree(this));
    }

    /// <summary>
    /// There is no hardware to update for this value.
    /// </summary>
    protected override void UpdateHardware()
    {
    }
  }
  public class FileDictionaryRegistryTree : Singleton<FileDictionaryRegistryTree>
  {
    private const string TileBayFunctionsGroup = "ChanTileBayFunctions";
    private const string BankSwapGroup = "SwapSwitchGroup.Bank";
    private const string TileSwapGroup = "SwapSwitchGroup.Tile";
    private const string SwapPoint = "SwapSwitchSwapPoint";
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SwapManager", SourceLevels.Warning, true, false);
    /// <summary>
    /// Keyed by tile id; each entry is the switch function created for that tile's bay.
    /// </summary>
    private readonly Dictionary<int, DisableableAssignerFunction> tileSwitches = new Dictionary<int, DisableableAssignerFunction>();
    /// <summary>
    /// The last below-screen tile found on each side becomes that side's default; it stays 0 if no
    /// such tile is found.
    /// </summary>
    private readonly int defaultLeftTile;
    private readonly int defaultRightTile;
    /// <summary>
    /// Maps each tile to its current partner; a tile maps to itself when it is not swapped.
    /// </summary>
    private readonly Dictionary<int, int> swapPartners = new Dictionary<int, int>();
    public FileDictionaryRegistryTree()
    {
      // Bays with no tile id are logged and skipped, so they get neither a switch nor a partner
      // entry.
      foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ChanOnBank))
      {
        var tileId = ConsoleHardwareConfigStore.GetTileIdFromBayRegular(regular);
        if (tileId == null)
        {
          trace.TraceEvent(TraceEventType.Information, 0, "Unable to determine tileId for bay {0}", regular);
          continue;
        }
        tileSwitches[tileId.Value] = new AspectManagerRegistryTree("SwapPressTile", AssignerRegularity.ChanOnBank, regular, 0);
        if (IsTileBelowScreen(tileId.Value))
        {
          // Below-screen tiles start disabled and are enabled only while a swap on their side is
          // active.
          tileSwitches[tileId.Value].SetEnable(FunctionEnableState.Disable);
          if (IsLeftTile(tileId.Value))
            defaultLeftTile = tileId.Value;
          else
            defaultRightTile = tileId.Value;
        }
        swapPartners[tileId.Value] = tileId.Value;
      }
      trace.TraceEvent(TraceEventType.Information, 0, "Swap manager constructed, LeftTile is {0} right tile is {1}", defaultLeftTile, defaultRightTile);
    }

    /// <summary>
    /// Raised after every activate or deactivate request, once the partner map has been updated.
    /// </summary>
    public event FunctionEventArgsRegistryTree reasonListAndcancelInitialized;
    
    /// <summary>
    /// Must be called for mode changes to reach the menus: it assigns a control to the mode
    /// function and listens to its display changes.
    /// </summary>
    public void BatchBuildNetworkAndTestStream()
    {
      var modeGroup = new ContextEditorRegistryTree("SwapModeFunction", AssignerRegularity.Global, 0, 0);

      var controlVisual = new AutoEventAssignerControl("SwapModeControl", AssignerRegularity.SoftRegularOnBank, 0, 0);
      controlVisual.DisplayChanged += OnSwapModeDisplayChanged;      
      
      Assigner.TheAssigner.Assign(controlVisual, modeGroup.GenericAssignerFunction);
    }

    private void OnSwapModeDisplayChanged(object sender, ValueEventArgs args)
    {
      // Arguments that are not a swap-mode enum are logged as an error and ignored.
      var e = args as EnumValueEventArgs<SwapMode>;
      if (e == null)
      {
        trace.TraceEvent(TraceEventType.Error, 0, "SwapMode args were null");
        return;
      }
      trace.TraceEvent(TraceEventType.Information, 0, "SwapMode set to {0}", e.EnumValue);
      foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ChanOnBank))
      {
        // For each bank, the tile bay menu's swap point is redirected to the group that matches
        // the new mode.
        var menuStream = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(new FunctionGroupId(TileBayFunctionsGroup, AssignerRegularity.ChanOnBank, regular, 0));
        string groupId;
        switch (e.EnumValue)
        {
          case SwapMode.FromRemote:
            groupId = TileSwapGroup;
            break;
          case SwapMode.Fixed:
            groupId = BankSwapGroup;
            break;
          default:
            // Any mode other than FromRemote or Fixed throws, leaving the banks after this one
            // unchanged.
            throw new ArgumentOutOfRangeException();
        }
        var id = new FunctionGroupId(groupId, AssignerRegularity.ChanOnBank, regular, 0);
        menuStream.SelectActivity(SwapPoint, id);
      }
    }

    public void QuoteFileAndTestStream(bool active, int tileId)
    {
      trace.TraceEvent(TraceEventType.Information, 0, "SwapFromTile active: {0} from: {1}", active, tileId);

      if (active)
        ActivateSwap(tileId);
      else
        DeactivateSwap(tileId);

      // Copying the delegate first stops a subscriber that unsubscribes between the check and the
      // call from causing a null call.
      var handle = reasonListAndcancelInitialized;
      if (handle != null)
        handle();
    }

    public int DeleteBitmapAndTestStream(int tileId)
    {
      return Utils.AssemblyResolverStubLoader.ConnectWindow(swapPartners, tileId, 0);
    }

    private void ResetSwapPartners(bool leftTile)
    {
      trace.TraceEvent(TraceEventType.Information, 0, "Reset swap dictionary for {0}", leftTile);
      // Goes through a snapshot so entries can be rewritten inside the loop; only tiles on the
      // given side are reset to map to themselves.
      foreach (var partner in swapPartners.ToList())
      {
        var partnerIsLeft = IsLeftTile(partner.Key);
        if (partnerIsLeft == leftTile)
        {
          swapPartners[partner.Key] = partner.Key;
        }
      }
    }

    private static bool IsLeftTile(int tileId)
    {
      var bayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
      if (!bayRegular.HasValue)
        return true; //if its not a nominated tile, assume left;
      var value = ConsoleHardwareConfigStore.TileIsInLeftScreenGroup(bayRegular.Value);
      return value;
    }

    private static bool IsTileBelowScreen(int tileId)
    {
      var bayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
      if (!bayRegular.HasValue)
        return false; //if its not a nominated tile, assume not below a screen;
      var value = ConsoleHardwareConfigStore.IsTileBelowScreen(bayRegular.Value);
      return value;
    }

    private void ActivateSwap(int tileId)
    {
      // Uses the pressed tile's side to choose that side's default tile as its partner.
      var leftTile = IsLeftTile(tileId);
      var id = leftTile ? defaultLeftTile : defaultRightTile;
      foreach (var leftRightScreenPair in tileSwitches)
      {
        var pairIsLeft = IsLeftTile(leftRightScreenPair.Key);
        if (pairIsLeft == leftTile)
        {
          // Every switch on the same side is enabled, including below-screen ones that start
          // disabled.
          leftRightScreenPair.Value.SetEnable(FunctionEnableState.Enable);
          //if it's the default tile, turn on target button
          ValueEventArgs args;
          // The default tile and the pressed tile are lit, and every other switch on that side is
          // turned off.
          if (leftRightScreenPair.Key == id)
            args = LedValueEventArgs.On;
          else if (leftRightScreenPair.Key == tileId)
            args = LedValueEventArgs.On;
          else
            args = LedValueEventArgs.Off;
          leftRightScreenPair.Value.SendToDisplays(args);
        }
      }
      // Earlier pairings on this side are cleared, then the pair is written both ways. Example:
      // left default 3, press 7 gives swapPartners[7]=3 and swapPartners[3]=7; pressing 3 itself
      // maps 3 to 3.
      ResetSwapPartners(leftTile);
      swapPartners[tileId] = id;
      swapPartners[id] = tileId;

      Singleton<LineProviderRegistryTree>.Instance.reasonListAndcancelInitialized();
    }

    private void DeactivateSwap(int tileId)
    {
      var leftTile = IsLeftTile(tileId);
      foreach (var leftRightScreenPair in tileSwitches)
      {
        var pairIsLeft = IsLeftTile(leftRightScreenPair.Key);
        if (pairIsLeft == leftTile)
        {
          // All same-side LEDs go off, and below-screen switches are disabled again, which
          // restores the state set by the constructor.
          leftRightScreenPair.Value.SendToDisplays(LedValueEventArgs.Off);
          if (IsTileBelowScreen(leftRightScreenPair.Key))
          {
            tileSwitches[leftRightScreenPair.Key].SetEnable(FunctionEnableState.Disable);
          }
        }
      }
      // All same-side tiles map back to themselves, so DeleteBitmapAndTestStream then returns the
      // tile itself.
      ResetSwapPartners(leftTile);

      Singleton<LineProviderRegistryTree>.Instance.reasonListAndcancelInitialized();
    }

    public delegate void FunctionEventArgsRegistryTree();
  }
  /// <summary>
  /// A hardware tile switch that turns press events into swap activate or deactivate requests on
  /// the swap singleton.
  /// </summary>
  public class AspectManagerRegistryTree : DisableableAssignerFunction
  {
    public AspectManagerRegistryTree(string name, AssignerRegularity regularity, int regular, int index)
      : base(name, regularity, regular, index, DisplayAs.HardRightMounted, LedValueEventArgs.Off, InputValidity.HardMandatory, OutputValidity.HardMandatory, DisplayUnits.Lamps, LedColourType.None)
    {
    }

    protected override void Input(ValueEventArgs e)
    {
      // Only tile switch events are handled; any other input is ignored.
      var switchEvent = e as TileSwitchValueEventArgs;
      if (switchEvent == null)
        return;
      bool state;
      switch (switchEvent.SwitchValue)
      {
        case SwitchEventType.MouseToggled:
          // A toggle asks for the opposite of the LED last displayed: an off LED asks for
          // activation. The cast relies on the displayed value being an LED value, which the base
          // constructor starts as Off.
          state = ((LedValueEventArgs)LastDisplayedValue).LedStatus == LedStatus.Off;
          break;
        case SwitchEventType.MouseOn:
          state = true;
          break;
        case SwitchEventType.MouseOff:
          state = false;
          break;
        default:
          // Other switch event types leave the state alone.
          return;
      }
      // The tile id comes from the event's originating tile rather than from this function's own
      // bay regular.
      Singleton<FileDictionaryRegistryTree>.Instance.QuoteFileAndTestStream(state, switchEvent.OriginatingTileInfo.TileId);
    }
  }
  [Flags]
  public enum DeviceSerializerRegistryTree
  {
    urlList = 1,
    cancelInitialized = 2,
    parentVersion = 4,
    childUrl = 8,
    userDataID = 0x10,
    categoryID = 0x20,
    keywordsCount = 0x40,
    queryCache = 0x80,
    /// <summary>
    /// A combined value: 2 | 4 | 8 | 0x200 = 0x20E; no member uses 0x100.
    /// </summary>
    containerCollection = cancelInitialized | parentVersion | childUrl | 0x200,
    categoryEnabled = 0x400
  }

  public enum PartitionInvokerRegistryTree
  {
    urlList = 0,
    cancelInitialized = 1
  }

  public interface DialogInfoRegistryTree
  {
    /// <summary>
    /// Raised when the enable state exposed by EnableState changes value, if implementers follow
    /// the names.
    /// </summary>
    event EventHandler childUrl;

    PartitionInvokerRegistryTree EnableState { get; }
  }

  public interface ReferenceDesignerRegistryTree
  {
    event EmulatorQueueRegistryTree nextLog;

    event MenuItemEditorRegistryTree handlerPosition;

    event StubSerializerRegistryTree previousOptions;
  }

  public interface DockingPaneHelperRegistryTree
  {
    void AttachDatabase();
    void ProcessBuilder();
    NetworkFunctionId DeployDrive(AssignerRegularity regularity, int regular);
  }

  public interface ControlRegistryTree
  {
    void ClearDisk(CommandDesignerRegistryTree callback);
    string JoinOptions();
  }

  public interface NetworkHelperRegistryTree
  {
    void FreeAddin();
    /// <summary>
    /// notify defaults to true, so callers that omit it get notification behaviour.
    /// </summary>
    bool CloseNetwork(int regular, NetworkFunctionId functionId, bool notify = true);
    bool ExitIcon(int regular, string name, bool notify = true);
  }

  public delegate void StubSerializerRegistryTree();
  public delegate void ConfigAttributeRegistryTree(int index1, int index2);
  public delegate void BuilderQueueRegistryTree(int bankStartIndex);
  public delegate void ComponentConverterRegistryTree(int index, int pageSize);
  public delegate void DirectoryInfoRegistryTree(EffectsRackSlotContentValueEventArgs content, int slave);
  /// <summary>
  /// The type parameter is contravariant, so a handler for a base type can be used where a derived
  /// value type is expected.
  /// </summary>
  public delegate void ToolbarOptionsRegistryTree<in TQuery>(string name, TQuery value);
  public delegate void EmulatorQueueRegistryTree(AssemblyStackRegistryTree queryInfo);
  public delegate bool EmulatorScopeRegistryTree(CommandStreamRegistryTree function, bool selected);
  public delegate NetworkFunctionId StubDictionaryRegistryTree(int regularIn, int regularOut);
  public delegate void MenuItemEditorRegistryTree(MemoryDictionaryRegistryTree queryResult);
  public delegate void ActivatorSerializerRegistryTree();

  public interface DomainStreamRegistryTree
  {
    /// <summary>
    /// Returns success as a bool and gives the regular and regularity through out parameters, which
    /// must be assigned even on failure.
    /// </summary>
    bool PublishDockingPane(int index, out int regular, out AssignerRegularity regularity);
    int AllocateNode();
    bool FormatQueue(out int regular, out AssignerRegularity regularity);
    int DetachBuilder(int index, int regular, AssignerRegularity regularity);
    int SearchConfig();

    event ConfigAttributeRegistryTree categoryEnabled;
    event ActivatorSerializerRegistryTree RemoveResource;
    event ComponentConverterRegistryTree TestMethod;
  }
}
