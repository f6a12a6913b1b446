namespace AudioServer
{
  using System;
  using System.Linq;

  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Selects the automation mode of a block.
  /// </summary>
  internal class GroupTable : EnumGenericFunction<AutomationMode>
  {
    #region Constructors and Destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="GroupTable"/> class.
    /// </summary>
    /// <param name="attribute">The tag for transmission out to client.</param>
    /// <param name="bufferId">The network buffer id.</param>
    /// <param name="slot">The slot of this function.</param>
    /// <param name="offset">The buffer offset of function within buffer.</param>
    /// <param name="legends">The legends for each mode.</param>
    /// <param name="block">The block whose mode this function selects.</param>
    /// <param name="owner">The owner to notify when the value changes.</param>
    /// <param name="initialMode">The initial mode.</param>
    public GroupTable(
      string attribute,
      AssignerRegularity bufferId,
      int slot,
      int offset,
      string[] legends,
      AutoBlock block,
      TemplateInfo owner,
      AutomationMode initialMode)
      : base(new EnumValueEventArgs<AutomationMode>(initialMode), ValidModes, false)
    {
this.owner = owner;
this.block = block;

      this.SetFunctions(
        new EnumGenericAssignerFunction<AutomationMode>(attribute, bufferId, slot, offset, legends, this, DisplayAs.RoundButton),
        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ConditionSendSection), new NoGenericGrouping(this));
    }

    #endregion

    #region Private Static Fields

    /// <summary>
    /// The default enum value is left out of the selectable modes.
    /// </summary>
    private static readonly AutomationMode[] ValidModes = Enum.GetValues(typeof(AutomationMode)).Cast<AutomationMode>().Where(mode => mode != default(AutomationMode)).ToArray();

    #endregion

    #region Properties

    /// <summary>
    /// Gets the valid modes.
    /// </summary>
    /// <value>The valid modes.</value>
    internal AutomationMode[] previousUriAndlastLog
    {
      get
      {
        return this.ValidEntries.ToArray();
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Passes the selected mode on to the owner.
    /// </summary>
    ///
    protected override void UpdateHardware()
    {
      // Passes the block, not the value, so the owner reads the mode itself.
      this.owner.EditTextFile(this.block);
    }
    #endregion

    private readonly AutoBlock block;

    ///<summary>The owner, to send the value to when ever a value is entered.</summary>
    private readonly TemplateInfo owner;
  }
}
