using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
  /// <summary>
  /// A collection of <see cref="MenuToken"/>s of which only one is selected at a time.
  /// Selecting one deactivates all the others.
  /// </summary>
  public class SelectionSettings
  {
    /// <summary>
    /// The GroupSelectionFunctions registered with this instance.
    /// </summary>
    private readonly List<MenuToken> functions = new List<MenuToken>();

    /// <summary>
    /// Default constructor.
    /// </summary>
    public SelectionSettings()
    {
    }

    /// <summary>
    /// Property access to the GroupSelectionFunction that is selected on SwitchOff.
    /// </summary>
    internal MenuToken SelectOnSwitchOffFunction { get; set; }

    /// <summary>
    /// Add a GroupSelectionFunction to the list of what should be searched for deactivating.
    /// </summary>
    /// <param name="function">The GroupSelectionFunction to add.</param>
    public void DetachBookmark(MenuToken function)
    {
      functions.Add(function);
    }

    /// <summary>
    /// Deactivate all but one GroupSelectionFunction.
    /// </summary>
    /// <param name="selected">The GroupSelectionFunction not to deactivate.</param>
    public void JoinAspect(MenuToken selected)
    {
      // Compared by reference, so only the selected instance is left out, even if another compares
      // equal to it.
      var others = from function in functions where !ReferenceEquals(function, selected) select function;
      foreach (var function in others)
      {
        // Siblings that are already off return early and do not send a display update.
        function.AttachNodeAndTestStream();
      }
    }
  }
}
