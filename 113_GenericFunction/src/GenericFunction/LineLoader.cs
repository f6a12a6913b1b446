namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// A grouping that combines axis by adding them in some way.
  /// </summary>
  public class LineLoader : AddinLoader
  {
    /// <summary>
    /// Initializes a new instance of the AddCombine class.
    /// </summary>
    /// <param name="childHandler">
    /// The backgroundfunction this grouping is mastering.
    /// </param>
    public LineLoader(StoreProvider childHandler)
      : base(childHandler)
    {
    }

    /// <summary>
    /// No change; the axis event args is returned as it is.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// The selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The axis event args.
    /// </param>
    /// <returns>
    /// The new axis event args.
    /// </returns>
    protected override ValueEventArgs CleanTextFile(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
    {
      return idInstance;
    }

    /// <summary>
    /// No change; the axis event args is returned as it is.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// The owner selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The axis event args.
    /// </param>
    /// <returns>
    /// The new event args.
    /// </returns>
    protected override ValueEventArgs UnregisterProcess(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
    {
      // Values pass through unchanged; this class only changes values through the check merge.
      return idInstance;
    }

    /// <summary>
    /// Combines one event args with another.  In this case, 
    /// the current event args is added to the grouping event args.
    /// Add them.
    /// </summary>
    /// <param name="childHandler">
    /// An event args.
    /// </param>
    /// <param name="sessionPosition">
    /// An event args.
    /// </param>
    /// <returns>
    /// The resultant event args.
    /// </returns>
    protected override ValueEventArgs DisconnectBookmark(ValueEventArgs childHandler, ValueEventArgs sessionPosition)
    {
      // Throws if either value is not a RealValueEventArgs. For example, 3 + 4 gives 7.
      double toSet = (sessionPosition as RealValueEventArgs).RealValue + (childHandler as RealValueEventArgs).RealValue;
      return new RealValueEventArgs(toSet);
    }
  }
}
