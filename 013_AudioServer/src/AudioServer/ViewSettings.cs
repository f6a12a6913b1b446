namespace AudioServer
{
  using global::PRIRORA.AudioEngine.Buffers;
  using global::PRIRORA.GenericFunctionLib;
  using global::PRIRORA.NetworkTypes;
  using global::PRIRORA.Utils;

  /// <summary>
  /// High-Pass Filter control for Dry
  /// </summary>
  internal class ViewSettings : RealGenericFunction
  {
    #region Private Constants

    /// <summary>
    /// Initial Frequency of HPF before it is turned on
    /// </summary>
    private const double messageInitialized = 20.0;

    #endregion

    #region Private Fields

    /// <summary>
    /// Output Object reference
    /// </summary>
    private readonly TeltanexStream currentPath;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewSettings"/> class.
    /// </summary>
    /// <param name="nameToken">The assigner.</param>
    /// <param name="reasonCount">The index.</param>
    /// <param name="syncObjectLength">The grouping.</param>
    /// <param name="activeKeywords">The level.</param>
    /// <param name="activeNames">The database controller.</param>
    public ViewSettings(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexStream activeNames) : base(logEnabled, messageInitialized, 2000.0, 21.0, double.NaN, false)
    {
      // The frequency runs from 20 to 2000 and is shown on a logarithmic knob; 20 is both the
      // initial value and the unity value. Storage and grouping here are factor based rather than
      // offset based, so linked knobs keep their ratio: a driver moving from 100 to 200 doubles a
      // slave sitting at 50 to 100. The currentPath field is assigned first because the storage
      // reads its AutoSection during construction.
      currentPath = activeNames;

      // Instantiate API and add to Assigner
      SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.HighPassFilter, nextUri, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1.0, DisplayUnits.dB, KnobGenericAssignerFunction.LinkBehaviour.DriverPotChangeSlavesRelative, false, false, 1.0),
        // Storage Implementation: Factor for Snapshots
        new FactorRealSnapshotStorageGenericStorage(this, currentPath.AutoSection),
        // Grouping Implementation: Factor for Master/Slave
        new FactorRelativeMasterSlaveGenericGrouping(this));
    }

    #endregion

    #region Private Static Fields

    /// <summary>
    /// Proper next URI tokens
    /// </summary>
    private static readonly string[] nextUri = new[] { "HPF", "HPF Freq", "HPF Frequency" };

    /// <summary>
    /// Value when Unity Frequency requested
    /// </summary>
    private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(20.0);

    #endregion

    #region Methods

    /// <summary>
    /// Notifies the media server to update the hardware.
    /// </summary>
    protected override void UpdateHardware()
    {
      // Notify View of change
      currentPath.ShowView();
    }

    #endregion
  }
}
