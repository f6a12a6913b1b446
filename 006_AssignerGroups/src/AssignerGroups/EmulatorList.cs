using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups {
  /// <summary>
  /// This class provides a way to group a number of switch functions,
  /// in such a way that when one is activated via a press, the others
  /// are de-activated.
  /// </summary>
  public class EmulatorList {
    private readonly ResourceStream _martian;

    #region Construction
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="functionRegularity">Regularity, regular and index identify the member functions.</param>
    /// <param name="regular"></param>
    /// <param name="index"></param>
    /// <param name="functionNames">The names used to find the parent function groups.</param>
    /// <param name="legends">The names of the swap points.</param>
    /// <param name="groupInfo">Information about which function is in which GroupSelectionFunction.</param>
    /// <param name="groupSelectionInfo">Information about how to register the members of the GroupSelectionFunction.</param>
    /// <param name="functionColour">Function colour</param>
    public EmulatorList(AssignerRegularity functionRegularity, int regular, int index,
                        string[] functionNames,
                        string[] legends,
                        DriveTable[] groupInfo,
                        AssistantProvider[] groupSelectionInfo,
                        LedColourType functionColour = LedColourType.Inherit) {
      // The number of legends sets how many swap points each member gets; functionNames and each
      // member's group names must be at least this long.
      var nodes = legends.Length;
      // If any member is marked select-on-switch-off, every other member becomes a default member
      // that redirects Off presses to it.
      var hasDefault = groupSelectionInfo.Any(s => s.SelectOnSwitchOff);

      _martian = new ResourceStream();

      // Only the first member created is marked first, so only it is lit at start-up.
      bool first = true;
      TextFileTable function;
      foreach (var functionInfo in groupSelectionInfo) {
        function = new TextFileTable(functionInfo.Name, functionRegularity, regular, index,
                                            functionInfo.Legends,
                                            _martian,
                                            functionInfo.BaseColour == LedColourType.Inherit
                                              ? functionColour
                                              : functionInfo.BaseColour, first,
                                            hasDefault && !functionInfo.SelectOnSwitchOff);
        for (int node = 0; node < nodes; ++node) {
          var partnerName = functionNames[node];
          var newGroupName = functionInfo.NewContainedGroupNames[node];
          var groupSpecifier = functionInfo.GroupSpecifiers[node];
          // Register the eventArgs in the group info entry for the new function,
          // pairing the functions in the entries together.
          function.AllocateSelection.SortPlugin(legends[node], groupInfo.Select(s => new DirectoryStream.WindowAttribute(s.PublishClient(partnerName),
              (groupSpecifier ?? s).PublishClient(newGroupName))));
          // Reset inside the node loop, so with no legends every member would be marked first.
          first = false;
        }
        if (functionInfo.SelectOnSwitchOff) {
          _martian.SelectOnSwitchOffFunction = function;
        }
      }

    }
    #endregion Construction

    #region Properties
    /// <summary>
    /// Get the function group.
    /// </summary>
    public ResourceStream ReduceSelection {
      get { return _martian; }
    }
    #endregion //Properties

    public class AssistantProvider {
      #region Construction
      public AssistantProvider(string name, string[] legends, string[] newContainedGroupNames, DriveTable[] groupSpecifiers = null, LedColourType baseColour = LedColourType.Inherit, bool selectOnSwitchOff = false)
      {
          Name = name;
          Legends = legends;
          NewContainedGroupNames = newContainedGroupNames;
          BaseColour = baseColour;
          SelectOnSwitchOff = selectOnSwitchOff;
          // With no specifiers, a null for each group name makes every swap fall back to the
          // groupInfo entry.
          GroupSpecifiers = groupSpecifiers ?? Enumerable.Repeat((DriveTable)null, newContainedGroupNames.Length).ToArray();
      } 
      #endregion //Construction

      #region Properties
      /// <summary>
      /// This string name identifies the object.
      /// </summary>
      public string Name { get; private set; }
      /// <summary>
      /// The legends of the function.
      /// </summary>
      public string[] Legends { get; private set; }
      /// <summary>
      /// The name of the set of GroupInfo to associate with this function.
      /// </summary>
      public string[] NewContainedGroupNames { get; private set; }

      /// <summary>
      /// Gets the base colour.
      /// </summary>
      public LedColourType BaseColour { get; private set; }

      /// <summary>
      /// Gets a bool indicating if this function is the one that, on recovery from
      /// power loss when the function signalled the same state as that of any other member
      /// of the group or with indeterminate state,
      /// would receive a switch off event.
      /// </summary>
      public bool SelectOnSwitchOff { get; private set; }

      /// <summary>
      /// Gets the array of GroupSelectionInfo 
      /// </summary>
      public DriveTable[] GroupSpecifiers { get; private set; }
      #endregion //Properties
    }
  }
}
