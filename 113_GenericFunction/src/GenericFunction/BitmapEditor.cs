namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Abstract base class for separable axis, which perform
  ///   math functions across axis.
  /// </summary>
  public abstract class BitmapEditor : AddinLoader
  {
    /// <summary>
    /// Whether a cancel is present.
    /// </summary>
    private bool activeCancel;

    /// <summary>
    /// The MME value that determines a cancel.
    /// </summary>
    private double idMap;

    /// <summary>
    /// Initializes a new instance of the WeightCombine class.
    /// </summary>
    /// <param name="childHandler">
    /// The backgroundfunction that this grouping is contained within.
    /// </param>
    protected BitmapEditor(StoreProvider childHandler)
      : base(childHandler)
    {
      // Starts with no cut-off, so CleanTextFile always combines until ResolveConfig is called.
      this.activeCancel = false;
      this.idMap = 0.0;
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
    protected abstract double ExtractToolbar(double childHandler, double sessionPosition, double idInstance);

    /// <summary>
    /// Combines axis into a grouping event args.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// The grouping selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The axis event args.
    /// </param>
    /// <returns>
    /// The new event args.
    /// </returns>
    protected abstract double OrderTreeNode(double childHandler, double sessionPosition, double idInstance);

    /// <summary>
    /// Combines the parameters in the same way as the grouping funciton, but
    ///   sets a value that prevents change from going above the cancel.
    /// </summary>
    /// <param name="childHandler">
    /// The cancel value.
    /// </param>
    public void ResolveConfig(double childHandler)
    {
      // Negative infinity turns the cut-off off; any other value, NaN included, turns it on.
      this.activeCancel = !double.IsNegativeInfinity(childHandler);
      this.idMap = childHandler;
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
    protected override ValueEventArgs CleanTextFile(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
    {
      var masterAxis = (childHandler as RealValueEventArgs).RealValue;
      // A master below the cut-off makes this return null, which locks the move out; Exit stops
      // at that null. A NaN value never compares below the cut-off.
      if (this.activeCancel && masterAxis < this.idMap)
      {
        return null;
      }

      // The argument order is rearranged: the current value is passed first, the master's value
      // second and the baseline third.
      double childAxis = this.OrderTreeNode((idInstance as RealValueEventArgs).RealValue, masterAxis, (sessionPosition as RealValueEventArgs).RealValue);
      return new RealValueEventArgs(childAxis);
    }

    /// <summary>
    /// Combines axis into a grouping event args.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// The grouping selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The axis event args.
    /// </param>
    /// <returns>
    /// The new event args.
    /// </returns>
    protected override ValueEventArgs UnregisterProcess(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
    {
      // The current value is passed first, the master's value second and the baseline third. For
      // example, with the adding subclass, 10, 7 and 5 give 10 + (7 - 5) = 12.
      double toSet = this.ExtractToolbar((idInstance as RealValueEventArgs).RealValue, (childHandler as RealValueEventArgs).RealValue, (sessionPosition as RealValueEventArgs).RealValue);
      return new RealValueEventArgs(toSet);
    }
  }
}
