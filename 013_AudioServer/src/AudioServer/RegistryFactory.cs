namespace AudioServer
{
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  ///   A class that represents the auto switching control on a TrueSinte operational unit.
  /// </summary>
  internal class RegistryFactory : IntRealGenericFunction
  {
    #region Constants

    /// <summary>
    ///   The initial value, one below the lowest rack slot.
    /// </summary>
    public static readonly int activeColor =
        AssignerRegularity.TrueSinte.Min() - 1;

    #endregion

    #region Static Fields

    /// <summary>
    /// Legend variants shown on the control, presumably from short to long.
    /// </summary>
    private static readonly string[] childOptions = { "Slot", "Rack Slot" };

    /// <summary>
    /// Starts one below the lowest TrueSinte slot, so the initial value lies outside the slot range
    /// and marks no slot selected.
    /// </summary>
    private static readonly RealValueEventArgs
        parentHandler = new RealValueEventArgs(activeColor);

    #endregion

    #region Fields

    private readonly MenuStream cancel;

    #endregion

    #region Constructors and Destructors

    public RegistryFactory(int driveId, AutoSection valueIndex, MenuStream instance)
        : base(
            parentHandler,
            activeColor,
            AssignerRegularity.TrueSinte.Max(),
            double.NaN,
            double.NaN)
    {
      // Assigned before SetFunctions, since UpdateHardware dereferences it.
      this.cancel = instance;

      // Create the knob assigner function for this setting.
      this.SetFunctions(
          new KnobGenericAssignerFunction(
              "SignalSwitcherAutoSwitch.RackSlotRegular",
              AssignerRegularity.Primary,
              driveId,
              0,
              DisplayAs.IntLink,
              childOptions,
              this),
          new ShowfileStorageGenericStorage(this),
          new NoGenericGrouping(this));
    }

    #endregion

    #region Methods

    protected override void UpdateHardware()
    {
      // Every value change makes the owner reload its path.
      this.cancel.LoadPath();
    }

    #endregion
  }
}
