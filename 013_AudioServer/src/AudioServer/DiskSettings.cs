/*
 * Provides a knob control for a frequency analyser's averaging value, on a logarithmic scale, with
 * its upper bound taken from the constructor. The constructor passes the shared value logEnabled,
 * 1 and that bound to the base, then wires a KnobGenericAssignerFunction, offset snapshot storage
 * in the owning set's automation section, and master/slave link grouping through SetFunctions.
 * When the value reaches the hardware stage, UpdateHardware hands this function to the owning
 * ResourceDictionary through IncreaseForm.
 */
namespace AudioServer {
  using NetworkTypes = PRIRORA.NetworkTypes;
  using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
  using GenericAssignerFunction = PRIRORA.GenericFunctionLib.GenericAssignerFunction;
  using GenericStorage = PRIRORA.GenericFunctionLib.GenericStorage;
  using GenericGrouping = PRIRORA.GenericFunctionLib.GenericGrouping;
  using AutoSection = PRIRORA.NetworkTypes.AutoSection;
  using LinkToMasterSlaveGenericGrouping = PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping;
  using IntRealGenericFunction = PRIRORA.GenericFunctionLib.IntRealGenericFunction;
  using RealGenericFunction = PRIRORA.GenericFunctionLib.RealGenericFunction;
  using OffsetRealSnapshotStorageGenericStorage = PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage;
  using KnobGenericAssignerFunction = PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction;
  using ScaleType = PRIRORA.NetworkTypes.ScaleType;
  using RealValueEventArgs = PRIRORA.NetworkTypes.RealValueEventArgs;
  using DisplayUnits = PRIRORA.NetworkTypes.DisplayUnits;
  using LinkBehaviour = PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour;

  /// <summary>
  /// Generic Function for Averaging of a Frequency Analyser
  /// </summary>
  class DiskSettings: PRIRORA.GenericFunctionLib.IntRealGenericFunction {
    /// <summary>
    /// Owning set; supplies the automation section and receives this function in UpdateHardware.
    /// </summary>
    private readonly ResourceDictionary currentPath;

    /// <summary>
    /// Initializes a new instance of the DiskSettings class.
    /// </summary>
    /// <param name="nameToken">Function name</param>
    /// <param name="activeNames">Owning function set</param>
    /// <param name="colorEnabled">Maximum value</param>
    public DiskSettings(string nameToken, PRIRORA.NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
        ResourceDictionary activeNames, int colorEnabled): base(logEnabled, 1, colorEnabled, double.NaN, double.NaN, false) {
      this.currentPath = activeNames;
      // The scale argument is 1 for a maximum of up to 16 and 16 divided by the maximum above
      // that; for example a maximum of 64 gives 0.25. The 16.0 literal keeps the division in
      // floating point, so it never truncates to 0.
      SetFunctions(new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, PRIRORA.NetworkTypes.DisplayAs.DisplayAsTfAnalyserAveraging, 
          DiskSettings.nextUri, this, /* hasParameterBounds */ false, PRIRORA.NetworkTypes.ScaleType.Logarithmic, double.NaN, double.NaN, colorEnabled > 16? 16.0 / colorEnabled: 1, PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown, 
          LinkBehaviour.Factor),
          new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage(this, currentPath.AutoSection, null),
          new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
    }

    /// <summary>
    /// Alias names for the knob.
    /// </summary>
    private static readonly string[] nextUri = new string[]{
        "Ave", "Averaging"
      };
    /// <summary>
    /// One value object shared by every DiskSettings and passed as the first base argument.
    /// </summary>
    private static readonly PRIRORA.NetworkTypes.RealValueEventArgs logEnabled = new PRIRORA.NetworkTypes.RealValueEventArgs(4);

    /// <summary>
    /// Passes this function itself to the owning set, unlike TreeNodeType, which calls
    /// ReplaceDatabase with no argument.
    /// </summary>
    protected override void UpdateHardware() {
      currentPath.IncreaseForm(this);
    }
  }
}
