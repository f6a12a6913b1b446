namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Support for mathematical combinations of sets of axis.
  /// </summary>
  public class ToolbarConverter : AddinLoader
  {
    /// <summary>
    /// Initializes a new instance of the CombinationSupportRelationship class.
    /// </summary>
    /// <param name="childHandler">
    /// The backgroundfunction that this grouping is contained within.
    /// </param>
    /// <param name="sessionPosition">
    /// The name state of this support relationship.
    /// </param>
    /// <param name="idInstance">
    /// The grouping state of the support relationship.
    /// </param>
    public ToolbarConverter(DialogCollection childHandler, bool sessionPosition = true, bool idInstance = false)
      : base(childHandler, sessionPosition, idInstance)
    {
    }

    /// <summary>
    /// No change, as this grouping has no grouping axis.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// The selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The event args containing the propagated information.
    /// </param>
    /// <returns>
    /// The event args containing the propagated information.
    /// </returns>
    protected override ValueEventArgs CleanTextFile(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
    {
      return idInstance;
    }

    /// <summary>
    /// No change, as this grouping has no grouping axis.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// The selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The event args containing the propagated information.
    /// </param>
    /// <returns>
    /// The event args containing the propagated information.
    /// </returns>
    protected override ValueEventArgs UnregisterProcess(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
    {
      return idInstance;
    }

    /// <summary>
    /// Returns grouping axis of this grouping.
    /// </summary>
    /// <param name="childHandler">
    /// A bool indicating whether this grouping should have the name applied.
    /// </param>
    /// <returns>
    /// The axis of this grouping.
    /// </returns>
    public override DialogCollection[] IncreasePane(out bool childHandler)
    {
      // Always set to true, whether or not any axes are found.
      childHandler = true;
      var functions = this.NavigateActivator();
      // An empty set is returned as null, not as an empty array, so callers must check for null.
      if (functions.Count <= 0)
      {
        return null;
      }

      return functions.ToArray();
    }
  }
}
