/*
 * Provides an enumerated selector for a frequency analyser's averaging mode, based on
 * TfAnalyserAveragingMode, whose base receives the Complex value through optionsToken. The
 * constructor passes an EnumGenericAssignerFunction, snapshot storage in the owning set's
 * automation section, and master/slave link grouping to SetFunctions. UpdateHardware asks the
 * owning ResourceDictionary to refresh through ReplaceDatabase.
 */
namespace AudioServer {
  using NetworkTypes = PRIRORA.NetworkTypes;
  using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
  using GenericAssignerFunction = PRIRORA.GenericFunctionLib.GenericAssignerFunction;
  using GenericStorage = PRIRORA.GenericFunctionLib.GenericStorage;
  using GenericGrouping = PRIRORA.GenericFunctionLib.GenericGrouping;
  using AutoSection = PRIRORA.NetworkTypes.AutoSection;
  using SnapshotStorageGenericStorage = PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;
  using EventTriggerSwitchAssignerFunction = PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction;
  using LinkToMasterSlaveGenericGrouping = PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping;
  using LedStatus = PRIRORA.NetworkTypes.LedStatus;
  using LedColourType = PRIRORA.NetworkTypes.LedColourType;
  using TfAnalyserAveragingMode = PRIRORA.NetworkTypes.TfAnalyserAveragingMode;
  using DisableableAssignerFunction = PRIRORA.AssignerLib.DisableableAssignerFunction;
  using LedEventTriggerSwitchAssignerFunction = PRIRORA.AssignerLib.LedEventTriggerSwitchAssignerFunction;
  using AssignableFunction = PRIRORA.AssignerLib.AssignableFunction;
  using TfAnalyserGraph = PRIRORA.NetworkTypes.TfAnalyserGraph;
  using LedValueEventArgs = PRIRORA.NetworkTypes.LedValueEventArgs;

  /// <summary>
  /// Generic Function for Averaging Mode selection for an Frequency Analyser
  /// </summary>
  class TreeNodeType: PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.TfAnalyserAveragingMode> {
    /// <summary>
    /// Owning set; supplies the automation section and is told to refresh in UpdateHardware.
    /// </summary>
    private readonly ResourceDictionary currentPath;

    /// <summary>
    /// Initializes a new instance of the TreeNodeType class.
    /// </summary>
    /// <param name="nameToken">Function name</param>
    /// <param name="activeNames">Owning function set</param>
    public TreeNodeType(string nameToken, PRIRORA.NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
        ResourceDictionary activeNames): base(optionsToken, /* validValues */ null, /* canLatch */ false) {
      this.currentPath = activeNames;
      // The assigner shows the value as an enum; the storage is plain snapshot storage, not the
      // offset storage DiskSettings uses.
      SetFunctions(new PRIRORA.GenericFunctionLib.EnumGenericAssignerFunction<PRIRORA.NetworkTypes.TfAnalyserAveragingMode>(
          nameToken, reasonCount, syncObjectLength, activeKeywords, TreeNodeType.nextUri, this, PRIRORA.NetworkTypes.DisplayAs.DisplayAsEnum),
          new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(this, currentPath.AutoSection, null),
          new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
    }

    /// <summary>
    /// Alias names for the selector.
    /// </summary>
    private static readonly string[] nextUri = new string[]{
        "Mode", "Ave Mode", "Averaging Mode"
      };
    /// <summary>
    /// One public static value object for every TreeNodeType, built with GetEnumValueEventArgs from
    /// Complex.
    /// </summary>
    public static readonly PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.TfAnalyserAveragingMode> optionsToken 
      = PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.TfAnalyserAveragingMode>.GetEnumValueEventArgs(PRIRORA.NetworkTypes.TfAnalyserAveragingMode.Complex);
    /// <summary>
    /// Unlike DiskSettings, passes no argument and lets the owning set refresh itself.
    /// </summary>
    protected override void UpdateHardware() {
      currentPath.ReplaceDatabase();
    }
  }
}
