namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  ///   This class defines a special value that holds a text value.
  /// </summary>
  public abstract class DatabaseSiteRegistryTree : DeploymentTokenRegistryTree
  {
    #region Constructors and Destructors

    /// <summary>Initializes a new instance of the <see cref="DatabaseSiteRegistryTree" /> class.</summary>
    /// <param name="initialValue">The initial value.</param>
    protected DatabaseSiteRegistryTree(TextValueEventArgs initialValue)
      : base(initialValue)
    {
    }

    #endregion

    #region Public Properties

    /// <summary>Gets the current value as a <see cref="TextValueEventArgs" />.</summary>
    public TextValueEventArgs DeployPane
    {
      get
      {
        // The cast throws if the current value is not a TextValueEventArgs.
        return (TextValueEventArgs)this.CurrentValue;
      }
    }

    #endregion
  }
}
