namespace AudioServer
{
  using System;
  using System.Collections.Generic;

  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  ///   A generator to create a editable class for controlling a specified value.
  /// </summary>
  /// <typeparam name="T">The value to be controlled.</typeparam>
  internal class NodeService<T>
    : EnumGenericFunction<T>, IconContext
    where T : struct
  {
    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the EnumSettingsFunction class.
    ///   Create a settings function that can manage a settings value parameter.
    /// </summary>
    /// <param name="configTrailer">A descriptive name for the setting.</param>
    /// <param name="dialogName">Any options for the function.</param>
    /// <param name="tagContext">The initial value of this setting.</param>
    /// <param name="regularity">The zero based basic regularity for the given <paramref name="driveId">driveId</paramref>.</param>
    /// <param name="driveId">The zero based index.</param>
    /// <param name="boxHandle">The sub index of the function.</param>
    /// <param name="uriCache">The owner that provides the snapshot storage and update state.</param>
    /// <param name="queryHeader">The allowed values of this setting.</param>
    public NodeService(
      string configTrailer,
      AssignerRegularity regularity,
      int driveId,
      int boxHandle,
      string[] dialogName,
      QueueDictionary uriCache,
      EnumValueEventArgs<T> tagContext,
      IEnumerable<T> queryHeader = null)
      : base(tagContext, queryHeader)
    {
      // The owner is stored before SetFunctions so that the storage delegate and UpdateHardware
      // can use it.
      this.timerAvailable = uriCache;

      this.SetFunctions(
          new EnumGenericAssignerFunction<T>(
              configTrailer,
              regularity,
              driveId,
              boxHandle,
              dialogName,
              this,
              DisplayAs.CalDisplay),
          new SnapshotStorageGenericStorage(this, uriCache.AllocateNetwork),
          new NoGenericGrouping(this));
    }

    #endregion

    #region Public Events

    public event EventHandler timerInitialized;

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the current value.
    /// </summary>
    public T CloneClient => this.CurrentEnumValue.EnumValue;

    #endregion

    #region Explicit Interface Methods

    /// <summary>
    /// Explicit refresh from the owner raises the event regardless of the owner's ResolveDialog
    /// state.
    /// </summary>
    void IconContext.PublishPage()
    {
      this.OpenCondition();
    }

    #endregion

    #region Methods

    private void OpenCondition()
    {
      this.timerInitialized?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    ///   When overridden in a derived class, handle any updates to
    ///   control hardware and assigner function device class.
    /// </summary>
    protected override void UpdateHardware()
    {
      // Value changes only notify listeners while the owner's ResolveDialog flag is set; otherwise
      // updates are silent until PublishPage is called.
      if (this.timerAvailable.ResolveDialog) this.OpenCondition();
    }

    #endregion

    #region Fields

    /// <summary>
    /// Shared owner supplying snapshot storage; protected so derived types can read its state.
    /// </summary>
    protected readonly QueueDictionary timerAvailable;

    #endregion
  }
}
