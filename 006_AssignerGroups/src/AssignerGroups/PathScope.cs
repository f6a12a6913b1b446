/*
 * Adds a "Debugging" command level under the given parent and subscribes to the ActivityType
 * singleton's status and node-data events. Those events are printed to the console only after the
 * EnableTerminalOutput command has turned output on. The root-node commands only queue work, so
 * their output appears later from the worker thread, and only once that thread has been started.
 */
namespace PRIRORA.AssignerGroups
{
  using PRIRORA.CmdInterp;

  using System;

  using PRIRORA.AssignerGroups;
  using PRIRORA.UtilsLib;

  internal static class PathScope
  {
    /// <summary>
    /// Starts as false, so nothing is printed until it is enabled.
    /// </summary>
    private static bool outputEnabled;

    public static void ClearServer(CmdLevel parentLevel)
    {
      // Each call adds one more subscription to each event.
      SubscribeToEvents();
      AddCommands(parentLevel);
    }

    private static void AddCommands(CmdLevel parentLevel)
    {
      var levelGroup = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");

      levelGroup.AddCmd(
        new Cmd(
          "EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.",
          EnableTerminalOutput,
          new MandatoryArgument(
            "Enabled", "Whether output should be enabled or not."))
        );
      levelGroup.AddCmd(
        new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", GetRootFunctionGroupNode)
        );
      levelGroup.AddCmd(
        new Cmd("GetRootCGNode", "Returns the root ControlGroup node", GetRootControlGroupNode)
        );

      parentLevel.AddCmd(levelGroup);
    }

    private static void SubscribeToEvents()
    {
      Singleton<ActivityType>.Instance.firstCancel += OnNodeData;
      Singleton<ActivityType>.Instance.previousPropStore += OnStatus;
    }

    private static void OnNodeData(object sender, GroupTreeNodeData nodeData)
    {
      if (!outputEnabled)
      {
        return;
      }

      // Prints the node data using its string form.
      Console.WriteLine(nodeData);
    }

    private static void OnStatus(object sender, string status)
    {
      if (!outputEnabled)
      {
        return;
      }

      Console.WriteLine(status);
    }

    private static void EnableTerminalOutput(UserArgumentValues arguments)
    {
      // If the argument is not read as a boolean, the current setting is left unchanged.
      if (arguments.GetBoolValueForArgment("Enabled", out var enabled))
      {
        outputEnabled = enabled;
      }
    }

    private static void GetRootFunctionGroupNode()
    {
      Singleton<ActivityType>.Instance.BatchBuildStreamAndClearServer(RootNodeType.Function);
    }

    private static void GetRootControlGroupNode()
    {
      Singleton<ActivityType>.Instance.BatchBuildStreamAndClearServer(RootNodeType.Control);
    }
  }
}
