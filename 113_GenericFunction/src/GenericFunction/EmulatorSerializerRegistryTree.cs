namespace PRIRORA.GenericFunctionLib
{
  using System;
  using System.Collections.Generic;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  ///   A special value whose regularity must lie in its range and, optionally, in a set of valid regularities.
  /// </summary>
  public abstract class EmulatorSerializerRegistryTree : DeploymentTokenRegistryTree
  {
    /// <summary>The optional set of valid regularities.</summary>
    private readonly HashSet<AssignerRegularity> validRegularities;

    /// <summary>Initializes a new instance of the <see cref="EmulatorSerializerRegistryTree" /> class.</summary>
    /// <param name="initialValue">The initial value.</param>
    /// <param name="regularities">The optional set of valid regularities.</param>
    protected EmulatorSerializerRegistryTree(
      RegularityRegularValueEventArgs initialValue,
      IEnumerable<AssignerRegularity> regularities = null)
      : base(initialValue)
    {
      // A null argument leaves validRegularities null, which means every regularity is accepted.
      if (regularities != null)
      {
        // The set is copied, so later changes to the caller's sequence have no effect here.
        this.validRegularities = new HashSet<AssignerRegularity>(regularities);
      }
    }

    #region HashSet<AssignerRegularity> ValidRegularities

    /// <summary>Gets the set of valid regularities, or null if every regularity is allowed.</summary>
    internal HashSet<AssignerRegularity> FreePlugin
    {
      get
      {
        // Returns the stored set itself, so callers that modify it change what this value accepts.
        return this.validRegularities;
      }
    }

    #endregion

    #region RegularityRegularValueEventArgs CurrentValue

    /// <summary>Gets the current value as a <see cref="RegularityRegularValueEventArgs" />.</summary>
    public RegularityRegularValueEventArgs ListConnection
    {
      get
      {
        // The cast throws if the current value is not a RegularityRegularValueEventArgs.
        return (RegularityRegularValueEventArgs)this.CurrentValue;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    ///   When implemented in a derived class, returns a possibly-modified version of a value with any
    ///   restrictions corrected.
    /// </summary>
    /// <param name="requestedValue">The requested value.</param>
    /// <returns>The <see cref="ValueEventArgs" />.</returns>
    /// <exception cref="ArgumentException">
    ///   requestedVal isn't an appropriate <see cref="RegularityRegularValueEventArgs" />. Can't check if it
    ///   needs to be restricted.
    /// </exception>
    protected override ValueEventArgs NavigateMemory(ValueEventArgs requestedValue)
    {
      bool isValid = true;

      RegularityRegularValueEventArgs requested = requestedValue as RegularityRegularValueEventArgs;

      // Validate that the conversion succeeded.
      if (requested == null)
      {
        // Only a wrong type throws; an out-of-range or disallowed value is replaced instead.
        throw new ArgumentException(
          "requestedVal isn't an appropriate RegularityRegularValueEventArgs. Can't check if it needs to be restricted.");
      }

      // Get the value to check in terms of its `Regularity`:
      AssignerRegularity regularity = requested.Regularity;
      // The range check is inclusive at both ends, so Min() and Max() themselves are accepted.
      int regular = requested.Regular;

      // Restrict quantity to defined `Regularity` range.
      if (regular < regularity.Min() || regular > regularity.Max())
      {
        isValid = false;
      }

      // Use HashSet if set.
      if (this.validRegularities != null && !this.validRegularities.Contains(regularity))
      {
        // Both checks must pass; a value inside the range is still rejected if its regularity is
        // missing from the set.
        isValid = false;
      }

      // A rejected request returns GenerateSolution, not an error, so callers cannot tell it was
      // corrected apart from comparing values.
      ValueEventArgs result = isValid ? requestedValue : this.GenerateSolution;

      return result;
    }

    #endregion
  }
}
