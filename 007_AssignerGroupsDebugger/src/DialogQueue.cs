/*
 * Adds a "Debugging" command level under a given level and prints events from the GroupDebugger
 * singleton to the terminal. FindStore first subscribes to the debugger's NodeDataUpdated and
 * StatusUpdated events, then registers three commands. The root-node commands only send a request
 * to the debugger; any node data that comes back arrives through NodeDataUpdated.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger
{
	/// <summary>
	/// Handles the command interpretation.
	/// </summary>
	internal static class DialogQueue
	{
		/// <summary>
		/// Shared by both event handlers; it starts false, so nothing prints until
		/// EnableTerminalOutput turns it on.
		/// </summary>
		private static bool outputEnabled;

		#region Public Methods

		public static void FindStore( CmdLevel levelIn )
		{
			SubscribeEvents();
			AddCommands( levelIn );
		}

		private static void AddCommands( CmdLevel levelIn )
		{
			CmdLevel sim = new CmdLevel( "Debugging", "Commands to debug groups and the group manager." );

			sim.AddCmd( new Cmd( "EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", EnableTerminalOutput, new MandatoryArgument( "Enabled", "Whether output should be enabled or not." ) ) );
			sim.AddCmd( new Cmd( "GetRootFGNode", "Returns the root FunctionGroup node", GetRootFunctionGroupNode ) );
			sim.AddCmd( new Cmd( "GetRootCGNode", "Returns the root ControlGroup node", GetRootControlGroupNode ) );

			// The new level is attached to levelIn only after all three commands are in it.
			levelIn.AddCmd( sim );
		}

		private static void SubscribeEvents()
		{
			Singleton<GroupDebugger>.Instance.NodeDataUpdated += OnNodeDataUpdated;
			Singleton<GroupDebugger>.Instance.StatusUpdated += OnStatusUpdated;
		}

		private static void OnNodeDataUpdated( object sender, GroupTreeNodeData nodeData )
		{
			if ( outputEnabled ) { Console.WriteLine( nodeData ); }
		}

		private static void OnStatusUpdated( object sender, string e )
		{
			if ( outputEnabled ) { Console.WriteLine( e ); }
		}

		private static void EnableTerminalOutput( UserArgumentValues arguments )
		{
			// If Enabled can't be read as a bool, the flag keeps its previous value.
			if ( arguments.GetBoolValueForArgument( "Enabled", out bool result ) )
			{
				outputEnabled = result;
			}
		}

		private static void GetRootFunctionGroupNode()
		{
			Singleton<GroupDebugger>.Instance.RequestRootNode( RootNodeType.Function );
		}

		private static void GetRootControlGroupNode()
		{
			Singleton<GroupDebugger>.Instance.RequestRootNode( RootNodeType.Control );
		}

		#endregion Public Methods
	}
}
