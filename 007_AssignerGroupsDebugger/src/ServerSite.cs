/*
 * Adds a "Debugging" command level under a given parent level and prints GroupDebugger node-data
 * and status events to the console while output is turned on. SaveStream subscribes the event
 * handlers, then registers the commands. Both handlers read the shared outputEnabled flag, which
 * only the EnableTerminalOutput command changes. The two root-node commands just pass a root type
 * to the debugger's RequestRootNode.
 */
using PRIRORA.CmdInterp;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
using System;

namespace AssignerGroups.Debugger
{
	static class ServerSite
	{
		/// <summary>
		/// Starts false, so events are dropped until EnableTerminalOutput turns printing on.
		/// </summary>
		private static bool outputEnabled = false;

		// Should be run at startup
		public static void SaveStream(CmdLevel parentLevel)
		{
			// Each call adds another subscription, so calling SaveStream twice would print every
			// event twice.
			SubscribeToDebugger();
			AddCommands(parentLevel);
		}

		/// <summary>
		/// Creates the debugging CmdLevel and adds all commands to it
		/// </summary>
		private static void AddCommands(CmdLevel parentLevel)
		{
			CmdLevel e = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");

			e.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", EnableTerminalOutput,
				new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));
			e.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", GetRootFunctionGroupNode));
			e.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", GetRootControlGroupNode));

			parentLevel.AddCmd(e);
		}

		/// <summary>
		/// Subscribes to debugger events and forwards them
		/// </summary>
		private static void SubscribeToDebugger()
		{
			Singleton<GroupDebugger>.Instance.NodeDataUpdated += new EventHandler<GroupTreeNodeData>(OnNodeDataUpdated);
			Singleton<GroupDebugger>.Instance.StatusUpdated += new EventHandler<string>(OnStatusUpdated);
		}

		private static void OnNodeDataUpdated(object sender, GroupTreeNodeData nodeData)
		{
			if (ServerSite.outputEnabled)
				Console.WriteLine(nodeData);
		}

		private static void OnStatusUpdated(object sender, string status)
		{
			if (ServerSite.outputEnabled)
				Console.WriteLine(status);
		}

		private static void EnableTerminalOutput(UserArgumentValues arguments)
		{
			bool e;
			// If the argument can't be read as a bool, the flag keeps its previous value.
			if (arguments.GetBoolValueForArgument("Enabled", out e))
				ServerSite.outputEnabled = e;
		}

		private static void GetRootFunctionGroupNode()
		{
			Singleton<GroupDebugger>.Instance.RequestRootNode(RootNodeType.Function);
		}

		private static void GetRootControlGroupNode()
		{
			Singleton<GroupDebugger>.Instance.RequestRootNode(RootNodeType.Control);
		}
	}
}
