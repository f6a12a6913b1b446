namespace PRIRORA.GenericFunctionLib
{
  /// <summary>
  /// A grouping that combines axis by multiplying them in some way.
  /// </summary>
  public class ReferenceScope : BitmapEditor
  {
    /// <summary>
    /// Initializes a new instance of the MultiplyCombine class.
    /// </summary>
    /// <param name="childHandler">
    /// The backgroundfunction this grouping is mastering.
    /// </param>
    public ReferenceScope(StoreProvider childHandler)
      : base(childHandler)
    {
    }

    /// <summary>
    /// Convert the changed grouping event args into changed axis
    /// that match the grouping.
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
    /// The new axis event args.
    /// </returns>
    protected override double ExtractToolbar(double childHandler, double sessionPosition, double idInstance)
    {
      // Scales by how far the master has moved from its baseline. For example, 10 × (6 / 3) = 20.
      // A baseline of 0 gives infinity or NaN.
      double division = sessionPosition / idInstance;
      return childHandler * division;
    }

    /// <summary>
    /// Combines axis into a owner event args.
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
    protected override double OrderTreeNode(double childHandler, double sessionPosition, double idInstance)
    {
      // The inverse of ExtractToolbar. For example, 20 / (6 / 3) = 10. A master value of 0 divides
      // by zero.
      double division = sessionPosition / idInstance;
      return childHandler / division;
    }
  }
}
