using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AssignerGroups {
  /// <summary>
  /// Holds the members of one group; at most one member is lit after a press.
  /// </summary>
  public class GroupSelectionFunctionIntercancelSet {
    GroupSelectionFunction _connect;
    readonly List<GroupSelectionFunction> _queryID = new List<GroupSelectionFunction>();

    #region Construction
    public GroupSelectionFunctionIntercancelSet() {
    }
    #endregion //Construction

    #region Properties
    /// <summary>
    /// The GroupSelectionFunction that may receive a switch-off event.
    /// </summary>
    internal GroupSelectionFunction SelectOnSwitchOffFunction {
      get { return _connect; }
      set { _connect = value; }
    }
    #endregion //Properties

    #region Public methods
    /// <summary>
    /// Adds a function to the group.
    /// </summary>
    /// <param name="function">The function to add to the group.</param>
    public void AddFunction(GroupSelectionFunction function) {
      _queryID.Add(function);
    }

    /// <summary>
    /// Switches off all functions that belong to the group, except for the
    /// provided one.
    /// </summary>
    /// <param name="fromHere">The function that was switched on.</param>
    public void SwitchOffOtherFunctions(GroupSelectionFunction fromHere) {
      // Compared by reference so only the pressed instance is skipped, whatever its Equals does.
      var functionsToSwitchOff = from c in _queryID where !ReferenceEquals(c, fromHere) select c;
      foreach (var function in functionsToSwitchOff) {
        // Only turns the LED off; the swaps of the switched-off members are not undone.
        function.SwitchOffLed();
      }
    }
    #endregion //Public methods
  }
}
