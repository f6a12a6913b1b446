using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
  /// <summary>
  /// Builds the swap points for a set of group swap controls.  Each <see cref="VectorResolver"/>
  /// with a FunctionId gets a control that swaps its function groups while its LED is lit;
  /// a <see cref="VectorResolver"/> without one gives the swaps that apply once no control is lit.
  /// </summary>
  public class ResourceEditor
  {
    /// <summary>
    /// Swapper applied once none of the controls managed here is lit.
    /// </summary>
    private readonly QueueEditor noneLitSwapper;

    /// <summary>
    /// I keep a list of all controls that I manage, so that I can tell when none of them is lit.
    /// </summary>
    private readonly List<PartitionTree> controls = new List<PartitionTree>();

    /// <summary>
    /// Creates the controls and their swap points.
    /// </summary>
    /// <param name="nameSuffix">Appended to the name of each control.</param>
    /// <param name="parentGroupNames">Names of the parent function groups, one per swap point.</param>
    /// <param name="swapPointIds">The ids of the swap points being created.</param>
    /// <param name="connections">Each yields the FunctionGroupIds of one swap.</param>
    /// <param name="transitions">Each element is a control (or none) and its list of new group names.</param>
    public ResourceEditor(string nameSuffix, string[] parentGroupNames, string[] swapPointIds, ConnectionTable[] connections, VectorResolver[] transitions)
    {
      // Every transition must supply at least as many names and group specifiers as there are swap
      // point ids.
      int count = swapPointIds.Length;
      foreach (VectorResolver transition in transitions)
      {
        QueueEditor swapper;
        if (transition.FunctionId != null)
        {
          FunctionId controlId = transition.FunctionId;
          PartitionTree control = new PartitionTree(controlId.Name + nameSuffix, controlId.Regularity, controlId.Regular, controlId.Index, this);
          controls.Add(control);
          // The control is assigned to its location before its swapper is filled.
          Assigner.TheAssigner.AssignById(control, transition.FunctionId, transition.FunctionId.Location);
          swapper = control.FunctionGroupSwapper;
        }
        else
        {
          // Only one transition without a FunctionId is kept; a later one replaces the earlier
          // swapper.
          noneLitSwapper = new QueueEditor();
          swapper = noneLitSwapper;
        }
        for (int i = 0; i < count; i++)
        {
          string parentGroupName = parentGroupNames[i];
          string newGroupName = transition.NewContainedGroupNames[i];
          ConnectionTable groupSpecifier = transition.GroupSpecifiers[i];
          // One OptionsInvoker is made per connection; a null group specifier means the same
          // connection finds both groups.
          swapper.InsertPane(swapPointIds[i], from connection in connections
            select new QueueEditor.OptionsInvoker(connection.JoinAspect(parentGroupName), (groupSpecifier ?? connection).JoinAspect(newGroupName)));
        }
      }
    }

    /// <summary>
    /// Applies the swaps for no lit control once none of the controls is lit.
    /// </summary>
    public void JoinAspect()
    {
      if (noneLitSwapper != null)
      {
        // Runs when a control's LED goes off; the none-lit swaps apply only once every control is
        // off.
        if (!controls.Any(control => control.LedIsOn))
        {
          noneLitSwapper.UnregisterEditor();
        }
      }
    }

    /// <summary>
    /// Pairs an optional control with the names of the function groups it swaps in.
    /// </summary>
    public class VectorResolver
    {
      public VectorResolver(NetworkFunctionId functionId, string[] newContainedGroupNames, ConnectionTable[] groupSpecifiers = null)
      {
        FunctionId = functionId;
        NewContainedGroupNames = newContainedGroupNames;
        // When no specifiers are given, this makes one null per name, so every new group is looked
        // up through its connection.
        GroupSpecifiers = groupSpecifiers ?? Enumerable.ToArray(Enumerable.Repeat<ConnectionTable>(null, newContainedGroupNames.Length));
      }

      /// <summary>
      /// The control; null for the swaps that apply once no control is lit.
      /// </summary>
      public NetworkFunctionId FunctionId { get; private set; }

      /// <summary>
      /// The FunctionGroups that you wish to swap in.
      /// </summary>
      public string[] NewContainedGroupNames { get; private set; }

      /// <summary>
      /// Optional tables used to find the new FunctionGroups, one per name.
      /// </summary>
      public ConnectionTable[] GroupSpecifiers { get; private set; }
    }
  }

  /// <summary>
  /// Control that swaps its function groups while its LED is lit and tells its
  /// <see cref="ResourceEditor"/> when it goes off.
  /// </summary>
  class PartitionTree : AssignerControl
  {
    private readonly ResourceEditor owner;
    private PrepareEventArgs prepareArgs;
    private bool ledIsOn;
    private QueueEditor swapper;

    public PartitionTree(string name, AssignerRegularity regularity, int regular, int index, ResourceEditor owner)
      : base(name, regularity, regular, index)
    {
      FunctionGroupSwapper = new QueueEditor();
      this.owner = owner;
    }

    public bool LedIsOn
    {
      get { return ledIsOn; }
      private set { ledIsOn = value; }
    }

    public QueueEditor FunctionGroupSwapper
    {
      get { return swapper; }
      private set { swapper = value; }
    }

    public override void Display(ValueEventArgs e)
    {
      // Copied to a local so the checks and the LED update use the same PrepareEventArgs.
      PrepareEventArgs prepare = prepareArgs;
      if (prepare != null && prepare.OutputValid == OutputValidity.Prepared)
      {
        LedValueEventArgs led = e as LedValueEventArgs;
        if (led != null)
        {
          SetLedIsOn(led.LedStatus == LedStatus.On);
        }
      }
    }

    public override void Prepare(PrepareEventArgs e)
    {
      // When output is no longer prepared, the LED counts as off, so the none-lit swaps can apply.
      prepareArgs = e;
      if (prepareArgs.OutputValid != OutputValidity.Prepared)
      {
        SetLedIsOn(false);
      }
    }

    private void SetLedIsOn(bool isOn)
    {
      // Acts only on a change of state, so repeated LED values do not swap the groups again.
      if (LedIsOn != isOn)
      {
        LedIsOn = isOn;
        if (LedIsOn)
        {
          FunctionGroupSwapper.UnregisterEditor();
        }
        else
        {
          OnLedOff();
        }
      }
    }

    private void OnLedOff()
    {
      owner.JoinAspect();
    }
  }

  /// <summary>
  /// Creates a set of GroupSelectionFunctions, one per <see cref="PaneStack"/>, each with swap points
  /// for the given function groups.  This class holds only the names of the function groups, not
  /// the actual function groups.
  /// </summary>
  public class OutlineSite
  {
    /// <summary>
    /// Selection settings shared by the GroupSelectionFunctions created by this instance.
    /// </summary>
    private readonly SelectionSettings selectionSettings;

    /// <summary>
    /// Constructor that positions us at a certain Location
    /// </summary>
    public OutlineSite(AssignerRegularity regularity, int regular, int index, string[] parentGroupNames,
      string[] swapPointIds, ConnectionTable[] connections, PaneStack[] panes,
      LedColourType baseColour = LedColourType.Transparent)
    {
      int count = swapPointIds.Length;
      // If any pane is the switch-off pane, each of the others sends a press while lit to it.
      bool anySelectOnSwitchOff = panes.Any(pane => pane.SelectOnSwitchOff);
      selectionSettings = new SelectionSettings();
      // Only the first pane is selected when EnableDeviceAndTestStream runs.
      bool switchOn = true;
      foreach (PaneStack pane in panes)
      {
        // A base colour of 0 means the pane gives none, so the colour passed to this constructor
        // is used.
        MenuToken menuToken = new MenuToken(pane.Name, regularity, regular, index, pane.Legends,
          selectionSettings, pane.BaseColour == 0 ? baseColour : pane.BaseColour, switchOn, anySelectOnSwitchOff && !pane.SelectOnSwitchOff);
        for (int i = 0; i < count; ++i)
        {
          string parentGroupName = parentGroupNames[i];
          string newGroupName = pane.NewContainedGroupNames[i];
          ConnectionTable groupSpecifier = pane.GroupSpecifiers[i];
          menuToken.BatchBuildRegistryAndTestStream.InsertPane(swapPointIds[i], from connection in connections
            select new QueueEditor.OptionsInvoker(connection.JoinAspect(parentGroupName), (groupSpecifier ?? connection).JoinAspect(newGroupName)));
        }
        if (pane.SelectOnSwitchOff)
        {
          // If several panes set this, the last one is used.
          selectionSettings.SelectOnSwitchOffFunction = menuToken;
        }
        switchOn = false;
      }
    }

    /// <summary>
    /// Maintains the list of GroupSelectionFunctions created by this instance.
    /// </summary>
    public SelectionSettings DetachBookmark
    {
      get { return selectionSettings; }
    }

    /// <summary>
    /// Contains all that is required for a GroupSelectionFunction and its Display list.
    /// </summary>
    public class PaneStack
    {
      public PaneStack(string name, string[] legends, string[] newContainedGroupNames,
        ConnectionTable[] groupSpecifiers = null, LedColourType baseColour = LedColourType.Transparent,
        bool selectOnSwitchOff = false)
      {
        Name = name;
        Legends = legends;
        NewContainedGroupNames = newContainedGroupNames;
        BaseColour = baseColour;
        SelectOnSwitchOff = selectOnSwitchOff;
        GroupSpecifiers = groupSpecifiers ?? Enumerable.ToArray(Enumerable.Repeat<ConnectionTable>(null, newContainedGroupNames.Length));
      }

      /// <summary>
      /// Path of GroupSelectionFunction.
      /// </summary>
      public string Name { get; private set; }

      /// <summary>
      /// GroupSelectionFunction output names.
      /// </summary>
      public string[] Legends { get; private set; }

      /// <summary>
      /// Names of the function groups to swap in.
      /// </summary>
      public string[] NewContainedGroupNames { get; private set; }

      /// <summary>
      /// GroupSelectionFunction base Colour.
      /// </summary>
      public LedColourType BaseColour { get; private set; }

      /// <summary>
      /// True if this is the GroupSelectionFunction that is selected on SwitchOff.
      /// </summary>
      public bool SelectOnSwitchOff { get; private set; }

      /// <summary>
      /// Optional tables used to find the new FunctionGroups, one per name.
      /// </summary>
      public ConnectionTable[] GroupSpecifiers { get; private set; }
    }
  }
}
