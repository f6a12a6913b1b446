namespace PRIRORA.GenericFunctionLib
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  ///   This SpecialValue is only valid if its underlying value matches one of a set of predefined values.
  /// </summary>
  public class DeviceTypeRegistryTree : EditorScopeRegistryTree
  {
    #region Static and Constant Fields

    /// <summary>The set of values that are valid for this SpecialValue.</summary>
    private HashSet<double> validValues;

    /// <summary>A function that converts integers to doubles by casting.</summary>
    private static Func<int, double> toDouble;

    #endregion

    #region Constructors and Destructors

    /// <summary>Initializes a new instance of the <see cref="DeviceTypeRegistryTree" /> class.</summary>
    /// <param name="initialValue">The initial value.</param>
    /// <param name="firstLimit">Passed on to the base class.</param>
    /// <param name="secondLimit">Passed on to the base class.</param>
    /// <param name="values">The set of values that are valid for this SpecialValue.</param>
    /// <param name="firstOption">Passed on to the base class.</param>
    /// <param name="secondOption">Passed on to the base class.</param>
    public DeviceTypeRegistryTree(
      RealValueEventArgs initialValue,
      double firstLimit,
      double secondLimit,
      HashSet<double> values = null,
      double firstOption = double.NaN,
      double secondOption = double.NaN)
      : base(initialValue, firstLimit, secondLimit, firstOption, secondOption)
    {
      // A null argument leaves ValidValues unset rather than replacing it with an empty set.
      if (values != null)
      {
        this.ValidValues = values;
      }
    }

    #endregion

    #region Public Properties

    /// <summary>Gets or sets the set of valid values for this SpecialValue.</summary>
    public HashSet<double> ValidValues
    {
      get
      {
        return this.validValues;
      }

      set
      {
        // The set is stored by reference, so later changes the caller makes to it take effect
        // here.
        this.validValues = value;
      }
    }

    #endregion

    #region Methods

    /// <summary>Traces the new value after ExitCondition is modified.</summary>
    protected override void UpdateHardware()
    {
      // The value is logged through the assigner function's Name, so GenericAssignerFunction must
      // be an AssignableFunction or the cast throws.
      PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
        TraceEventType.Information,
        0,
        "Setting \"{0}\" changed to {1}",
        ((AssignableFunction)GenericAssignerFunction).Name,
        this.ExitCondition);
    }

    /// <summary>Method to safely change possible values.</summary>
    /// <param name="values">The new values to use as "valid" values.</param>
    public void CleanBuilder(IEnumerable<int> values)
    {
      IEnumerable<int> source = values;

      // The delegate is created once and reused; the null check allows it to be created on first
      // use.
      if (toDouble == null)
      {
        toDouble = ToDouble;
      }

      // Each integer converts to an exact double, so { 1, 1, 2 } becomes { 1.0, 2.0 }.
      this.CleanBuilder(source.Select(toDouble).Distinct().ToList());
    }

    /// <summary>Method to safely change possible values.</summary>
    /// <param name="values">The new values to use as "valid" values.</param>
    public void CleanBuilder(IEnumerable<double> values)
    {
      HashSet<double> newValues = new HashSet<double>();

      double current;

      foreach (double value in values)
      {
        current = value;

        newValues.Add(current);
      }

      // An empty input is ignored: the old set stays in place and the function is not prepared
      // again.
      if (newValues.Count > 0)
      {
        // PrepareAgain runs after the set is replaced so the function picks up the new valid
        // values.
        this.ValidValues = newValues;
        ((AssignerFunction)this.GenericAssignerFunction).PrepareAgain();
      }
    }

    /// <summary>Converts an integer to a double by casting.</summary>
    /// <param name="value">An integer.</param>
    /// <returns>An equivalent double.</returns>
    private static double ToDouble(int value)
    {
      return value;
    }

    #endregion
  }
}
