namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  ///   This class defines a special value that represents a function which can be executed.
  /// </summary>
  public abstract class PartitionLoaderRegistryTree : DeploymentTokenRegistryTree
  {
    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="PartitionLoaderRegistryTree" /> class.
    /// </summary>
    /// <param name="functionId">The function identifier.</param>
    /// <param name="paramKinds">The param kind(s).</param>
    /// <param name="firstLedStatus">The first LED status.</param>
    /// <param name="secondLedStatus">The second LED status.</param>
    protected PartitionLoaderRegistryTree(
      FunctionId functionId,
      string[] paramKinds,
      LedStatus firstLedStatus = LedStatus.ValuesOnly,
      LedStatus secondLedStatus = LedStatus.None)
      : base(SwitchValueEventArgs.NotSet)
    {
      // The assigner function and its two companion objects are created here and receive this
      // instance.
      this.PrintFunction(
        new PathStreamRegistryTree(functionId, paramKinds, this, firstLedStatus, secondLedStatus),
        new CommandServiceRegistryTree(this),
        new ToolboxOptionsRegistryTree(this));
    }

    /// <summary>
    /// Builds the FunctionId from its parts, with LedStatus.ValuesOnly and LedStatus.None as the
    /// fixed LED states.
    /// </summary>
    protected PartitionLoaderRegistryTree(
      string name,
      AssignerRegularity regularity,
      int digits,
      int decimals,
      string[] paramKinds)
      : this(
        new FunctionId(name, regularity, digits, decimals),
        paramKinds,
        LedStatus.ValuesOnly,
        LedStatus.None)
    {
    }

    #endregion

    #region Public Properties

    /// <summary>Gets the assigner function as a <see cref="PathStreamRegistryTree" />.</summary>
    public PathStreamRegistryTree CleanAssembly
    {
      get
      {
        // Gives null if the assigner function is not a PathStreamRegistryTree.
        return this.GenericAssignerFunction as PathStreamRegistryTree;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    ///   There's nothing to update here.
    /// </summary>
    protected sealed override void UpdateHardware()
    {
    }

    /// <summary>
    /// Derived classes perform the action of the function here.
    /// </summary>
    protected internal abstract void AllocateStream();

    #endregion
  }
}
