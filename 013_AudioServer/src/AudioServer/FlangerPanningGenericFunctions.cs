/*
 * Defines three knob-backed real-valued parameters, each of which passes a changed value on by
 * calling one update method of its owning block from UpdateHardware. Each one wires the same trio
 * at construction: a linear knob assigner for the client, snapshot storage tied to the owner's
 * AutoSection, and relative master/slave grouping with no partner. They differ only in range,
 * default, legends and which owner method they call.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
  #region Generic Functions

  internal class OptionsOptions : RealGenericFunction
  {
    #region Private Fields

    private TextFileAttribute owner;

    #endregion

    #region Constructors and Destructor

    /// <summary>
    /// The base receives the default and the range -90 to 90. DefaultValue is already set when this
    /// call reads it, since C# runs static field initializers before a static field is first used.
    /// The owner must be non-null, because its AutoSection is read while building the storage.
    /// </summary>
    public OptionsOptions(string attribute, int start, AssignerRegularity userBuf, int offset, TextFileAttribute owner)
      : base(DefaultValue, -90, 90)
    {
      this.owner = owner;

      this.SetFunctions(

        new KnobGenericAssignerFunction(attribute, userBuf, start, offset, DisplayAs.Regular, StandardLegends.FeedbackLegends, this, false, ScaleType.Linear), new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
    }

    #endregion

    #region Private Static Fields

    private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(-70);

    #endregion

    #region Methods

    private void DisableDomain()
    {
    }

    #endregion

    #region Protected Methods and Operators

    protected override void UpdateHardware()
    {
      TextFileAttribute.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "PhaserClassicFeedbackFunction: Update Hardware called with value {0}", this.CurrentRealValue);
      // The current value is traced before the owner is asked to push the feedback setting, so
      // each hardware update from this function leaves a verbose trace line.
      this.owner.BatchBuildRegistry();
    }

    #endregion
  }

  internal class OptionsResolver : RealGenericFunction
  {
    #region Private Fields

    private PageQueue owner;

    #endregion

    #region Constructors and Destructor

    /// <summary>
    /// The range is 0 to 100 with a default of 100, read as a percentage by the default's own
    /// comment. As above, the owner's AutoSection is read here, so the owner cannot be null.
    /// </summary>
    public OptionsResolver(string attribute, int start, AssignerRegularity userBuf, int offset, PageQueue owner)
      : base(DefaultValue, 0, 100)
    {
      this.owner = owner;

      this.SetFunctions(

        new KnobGenericAssignerFunction(attribute, userBuf, start, offset, DisplayAs.Regular, StandardLegends.FxMixLegends, this, false, ScaleType.Linear), new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
    }

    #endregion

    #region Private Static Fields

    private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100);    // %

    #endregion

    #region Methods

    private void DisableDomain()
    {
    }

    #endregion

    #region Protected Methods and Operators

    protected override void UpdateHardware()
    {
      // Unlike the other two functions, this update notifies the owner without tracing first.
      this.owner.ReplaceSolution();
    }

    #endregion
  }

  internal class WindowInvoker : RealGenericFunction
  {
    #region Private Fields

    private DirectoryLayout owner;

    #endregion

    #region Constructors and Destructor

    public WindowInvoker(string attribute, int start, AssignerRegularity userBuf, int offset, DirectoryLayout owner)
      : base(DefaultValue, 0, 100)
    {
      this.owner = owner;

      this.SetFunctions(

        new KnobGenericAssignerFunction(attribute, userBuf, start, offset, DisplayAs.Regular, StandardLegends.FxMixLegends, this, false, ScaleType.Linear), new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
    }

    #endregion

    #region Private Static Fields

    private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100);    // %

    #endregion

    #region Methods

    private void DisableDomain()
    {
    }

    #endregion

    #region Protected Methods and Operators

    protected override void UpdateHardware()
    {
      // Logs through the owner type's static trace source, then calls the owner's update method.
      DirectoryLayout.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SimpleDelayMixFunction: Update Hardware called with value {0}", this.CurrentRealValue);
      this.owner.PublishVector();
    }

    #endregion
  }

  #endregion
}
