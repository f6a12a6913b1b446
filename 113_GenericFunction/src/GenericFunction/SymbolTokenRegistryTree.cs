namespace PRIRORA.GenericFunctionLib
{
  using System;

  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// An executable function that runs a delegate it was given when created.
  /// </summary>
  public class SymbolTokenRegistryTree : PartitionLoaderRegistryTree
  {
    #region Fields

    /// <summary>The action to run when the function is executed.</summary>
    private readonly Action action;

    #endregion

    #region Constructors and Destructors

    /// <summary>Initializes a new instance of the <see cref="SymbolTokenRegistryTree" /> class.</summary>
    /// <param name="name">
    ///   A string representing the (simple) name of the function. Typically this corresponds to the name of
    ///   the function.
    /// </param>
    /// <param name="regularity">AssignerRegularity of the returned value.</param>
    /// <param name="digits">The default number of digits to display in the assigner.</param>
    /// <param name="decimals">The default number of virtual positions to the right of the decimal place.</param>
    /// <param name="paramKinds">The param kind(s).</param>
    /// <param name="callback">The action to run when the function is executed.</param>
    /// <param name="firstLedStatus">The first LED status.</param>
    /// <param name="secondLedStatus">The second LED status.</param>
    public SymbolTokenRegistryTree(
      string name,
      AssignerRegularity regularity,
      int digits,
      int decimals,
      string[] paramKinds,
      Action callback,
      LedStatus firstLedStatus = LedStatus.ValuesOnly,
      LedStatus secondLedStatus = LedStatus.None)
      : this(
        new FunctionId(name, regularity, digits, decimals),
        paramKinds,
        callback,
        firstLedStatus,
        secondLedStatus)
    {
    }

    /// <summary>
    /// The callback is stored without a null check; a null callback throws only when AllocateStream
    /// runs.
    /// </summary>
    public SymbolTokenRegistryTree(
      FunctionId functionId,
      string[] paramKinds,
      Action callback,
      LedStatus firstLedStatus = LedStatus.ValuesOnly,
      LedStatus secondLedStatus = LedStatus.None)
      : base(functionId, paramKinds, firstLedStatus, secondLedStatus)
    {
      // The delegate is kept for the lifetime of the object and invoked each time the function
      // executes.
      this.action = callback;
    }

    #endregion

    #region Methods

    /// <summary>Executes the particular function.</summary>
    protected internal sealed override void AllocateStream()
    {
      // An exception thrown by the callback passes straight to the caller.
      this.action();
    }

    #endregion
  }
}
