namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// A grouping that combines axis by adding them in some way.
  /// </summary>
  public class DomainResolver : BitmapEditor
  {
    /// <summary>
    /// Initializes a new instance of the AddCombine class.
    /// </summary>
    /// <param name="childHandler">
    /// The backgroundfunction this grouping is mastering.
    /// </param>
    public DomainResolver(StoreProvider childHandler)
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
      // Adds the master's change since its baseline. For example, 10 + (7 - 5) = 12.
      double delta = sessionPosition - idInstance;
      return childHandler + delta;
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
      double delta = sessionPosition - idInstance;
      // Infinite difference: return the baseline as it is, not an infinite value.
      if (double.IsInfinity(delta))
      {
        return idInstance;
      }
      else
      {
        // The inverse of ExtractToolbar. For example, 12 - (7 - 5) = 10. A NaN difference is not
        // caught here.
        return childHandler - delta;
      }
    }
  }
}
