namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Support for lineCombination relationships.
  /// </summary>
  public class LineContext : AddinLoader
  {
    /// <summary>
    /// Initializes a new instance of the UnaryRelationship class.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping that this grouping is command in.
    /// </param>
    public LineContext(DialogCollection childHandler)
      : base(childHandler)
    {
    }

    /// <summary>
    /// Back propagates the lineCombination state of the selement to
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
      // Both directions return the current value unchanged, so masters never change it.
      return idInstance;
    }

    /// <summary>
    /// Forward propagates the lineCombination event args of the grouping axis & the axis event args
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
      return idInstance;
    }
  }
}
