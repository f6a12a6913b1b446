namespace AudioServer
{
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  ///   A class that represents the bidirectional control on a TrueSinte control unit.
  /// </summary>
  internal class ResourceSerializer : BoolGenericFunction
  {
    #region Static Fields

    private static readonly string[] childOptions =
      {
        "Bi", "Bidirectional", "Bidirectional Auto-Switching"
      };

    #endregion

    #region Constructors and Destructors

    public ResourceSerializer(int driveId)
        : base(BoolValueEventArgs.False, false)
    {
      // Create the switch assigner function for this setting.
      this.SetFunctions(
        new SwitchGenericAssignerFunction(
          "SignalSwitcherBidirectional",
          AssignerRegularity.Primary,
          driveId,
          0,
          childOptions,
          this),
        new ShowfileStorageGenericStorage(this),
        new NoGenericGrouping(this));
    }

    #endregion

    #region Methods

    /// <summary>
    /// The value is only stored and assigned; no hardware action is taken on change.
    /// </summary>
    protected override void UpdateHardware()
    {
    }

    #endregion
  }
}
