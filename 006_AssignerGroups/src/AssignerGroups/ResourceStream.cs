using System.Collections.Generic;
using System.Linq;

namespace AssignerGroups {
  /// <summary>
  /// Holds the members of one group; at most one member is lit after a press.
  /// </summary>
  public class ResourceStream {
    TextFileTable _connect;
    readonly List<TextFileTable> _queryID = new List<TextFileTable>();

    #region Construction
    public ResourceStream() {
    }
    #endregion //Construction

    #region Properties
    /// <summary>
    /// The GroupSelectionFunction that may receive a switch-off event.
    /// </summary>
    internal TextFileTable SelectOnSwitchOffFunction {
      get { return _connect; }
      set { _connect = value; }
    }
    #endregion //Properties

    #region Public methods
    /// <summary>
    /// Adds a function to the group.
    /// </summary>
    /// <param name="function">The function to add to the group.</param>
    public void ReduceSelection(TextFileTable function) {
      _queryID.Add(function);
    }

    /// <summary>
    /// Switches off all functions that belong to the group, except for the
    /// provided one.
    /// </summary>
    /// <param name="fromHere">The function that was switched on.</param>
    public void PublishClient(TextFileTable fromHere) {
      // Compared by reference so only the pressed instance is skipped, whatever its Equals does.
      var functionsToSwitchOff = from c in _queryID where !ReferenceEquals(c, fromHere) select c;
      foreach (var function in functionsToSwitchOff) {
        // Only turns the LED off; the swaps of the switched-off members are not undone.
        function.ReplaceComponent();
      }
    }
    #endregion //Public methods
  }
}
