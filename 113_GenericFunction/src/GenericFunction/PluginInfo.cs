namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Support for E axis.
  /// </summary>
  public class PluginInfo : AddinLoader
  {
    /// <summary>
    /// Initializes a new instance of the SupportRelationship class.
    /// </summary>
    /// <param name="childHandler">
    /// The function that E will be used in.
    /// </param>
    public PluginInfo(DiskFactory childHandler)
      : base(childHandler)
    {
    }

    /// <summary>
    /// Back propagates the E state of the selement to
    /// the selement.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// the selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The axis event args.
    /// </param>
    /// <returns>
    /// The event args containing the back propagated information.
    /// </returns>
    protected override ValueEventArgs CleanTextFile(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
    {
      return idInstance;
    }

    /// <summary>
    /// Forward propagates the E event args of the grouping axis & the axis event args
    /// into the grouping selectionManagers.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// the selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The axis event args.
    /// </param>
    /// <returns>
    /// The event args containing the propagated information.
    /// </returns>
    protected override ValueEventArgs UnregisterProcess(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
    {
      // Throws NullReferenceException if either value is not a BoolValueEventArgs.
      bool masterAxis = (childHandler as BoolValueEventArgs).BoolValue;
      // Logical OR: the result is true when either the current value or the master's value is
      // true. For example, false and true give true.
      bool groupingAxis = (idInstance as BoolValueEventArgs).BoolValue ? true : masterAxis;
      return new BoolValueEventArgs(groupingAxis);
    }
  }
}
