namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Base class for grouping that have one axis that corresponds to
  /// a function and a second axis that is a selement (unspecified type).
  /// </summary>
  public class XmlFileSet : OptionsSerializer
  {
    /// <summary>
    /// Initializes a new instance of the SupportRelationship class.
    /// </summary>
    /// <param name="childHandler">
    /// The backgroundfunction that this grouping is contained within.
    /// </param>
    public XmlFileSet(DialogCollection childHandler)
      : base(childHandler)
    {
    }

    /// <summary>
    /// Does nothing since there is no propagation.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args to propagate.
    /// </param>
    /// <returns>
    /// The new event args.
    /// </returns>
    public override ValueEventArgs Exit(ValueEventArgs childHandler)
    {
      // Value passes through unchanged; no masters are involved.
      return childHandler;
    }

    /// <summary>
    /// Passes the set onto the axis.
    /// </summary>
    /// <param name="childHandler">
    /// The new event args for the function.
    /// </param>
    public override void ToggleConnection(ValueEventArgs childHandler)
    {
      // Goes straight to the owner with no master or nameHandle fan-out, unlike AddinLoader.
      this.FreeNode.FreeBitmap(childHandler);
    }

    /// <summary>
    /// Does nothing since this type of grouping has no grouping axis.
    /// </summary>
    /// <param name="childHandler">
    /// The event args to propagate.
    /// </param>
    /// <returns>
    /// The new event args.
    /// </returns>
    public override ValueEventArgs UncheckAddin(ValueEventArgs childHandler)
    {
      return childHandler;
    }
  }
}
