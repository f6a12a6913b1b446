namespace AudioServer
{
  using global::System;
  using global::PRIRORA.AudioEngine.Buffers;
  using global::PRIRORA.GenericFunctionLib;
  using global::PRIRORA.NetworkTypes;
  using global::PRIRORA.Utils;

  /// <summary>
  /// Trim control for Dry
  /// </summary>
  internal class ImageSite : RealGenericFunction
  {
    #region Private Fields

    /// <summary>
    /// Database Object reference
    /// </summary>
    private readonly TeltanexStream rootUserData;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageSite" /> class.
    /// </summary>
    /// <param name="nameToken">The assigner.</param>
    /// <param name="reasonCount">The index.</param>
    /// <param name="syncObjectLength">The grouping.</param>
    /// <param name="activeKeywords">The level.</param>
    /// <param name="activeNames">The database controller.</param>
    public ImageSite(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexStream activeNames) : base(logEnabled, -24.0, 24.0, double.NaN, double.NaN, false)
    {
      // The level is held in dB and clamped to -24..+24, with 0 dB as the unity value. It uses
      // offset snapshot storage and offset grouping, so snapshots and linked slaves move by the
      // same number of dB as the driver: a driver going from 0 to +6 dB pulls a slave at -3 dB to
      // +3 dB. The rootUserData field must be set before SetFunctions, because the snapshot
      // storage reads its AutoSection.
      rootUserData = activeNames;

      // Instantiate API and add to Assigner
      SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DecibelPlus18, nextUri, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.dB, KnobGenericAssignerFunction.LinkBehaviour.DriverPotChangeSlavesAbsolute, false, false, 1.0),
        // Storage Implementation: Offset for Snapshots
        new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
        // Grouping Implementation: Offset for Master/Slave
        new OffsetRelativeMasterSlaveGenericGrouping(this));
    }

    #endregion

    #region Private Static Fields

    /// <summary>
    /// Proper next URI tokens
    /// </summary>
    private static readonly string[] nextUri = new[] { "Dry", "Dry Trim" };

    /// <summary>
    /// Value when Unity Level requested
    /// </summary>
    private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0.0);

    #endregion

    #region Methods

    /// <summary>
    /// Notifies the media server to update the hardware.
    /// </summary>
    protected override void UpdateHardware()
    {
      // Notify View of change
      rootUserData.AttachVector();
    }

    #endregion
  }
}
