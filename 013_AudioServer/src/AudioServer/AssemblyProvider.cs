namespace AudioServer
{
  using global::PRIRORA.GenericFunctionLib;
  using global::PRIRORA.NetworkTypes;
  using global::PRIRORA.AudioEngine.Buffers;
  using global::PRIRORA.Utils;

  /// <summary>
  /// Output control for Trim
  /// </summary>
  /// <seealso cref="PRIRORA.GenericFunctionLib.RealGenericFunction" />
  internal class AssemblyProvider : RealGenericFunction
  {
    #region Private Fields

    /// <summary>
    /// Database Object reference
    /// </summary>
    private readonly TeltanexStream rootUserData;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AssemblyProvider" /> class.
    /// </summary>
    /// <param name="nameToken">The assigner.</param>
    /// <param name="reasonCount">The index.</param>
    /// <param name="syncObjectLength">The grouping.</param>
    /// <param name="activeKeywords">The level.</param>
    /// <param name="activeNames">The database controller.</param>
    public AssemblyProvider(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexStream activeNames) : base(logEnabled, -30.0, 30.0, double.NaN, double.NaN, false)
    {
      // Save for Notification of change
      rootUserData = activeNames;

      // Instantiate API and add to Assigner
      SetFunctions(new OptionsStack(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DecibelPlus18, nextUri, this, rootUserData),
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
    private static readonly string[] nextUri = new[] { "Out", "Output" };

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
      // Notify Meters of change
      rootUserData.DisposeMemory();
    }

    #endregion
  }
}
