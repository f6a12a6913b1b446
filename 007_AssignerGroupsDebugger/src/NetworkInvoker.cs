/*
 * Hooks a terminal debugging front end onto the shared GroupDebugger: ReplaceBuilder subscribes to
 * its node-data and status events and adds a "Debugging" command level under the given parent. The
 * root-node commands only send requests, and results come back later through those events. The
 * events print to the console only while the static output flag is on, and the flag starts false,
 * so nothing prints until EnableTerminalOutput is run with true.
 */
namespace AssignerGroups.Debugger
{
    using System;
    using PRIRORA.AssignerGroups;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;
    
    
    internal static class NetworkInvoker
    {
        /// <summary>
        /// Read by both event handlers; it stays false until the EnableTerminalOutput command sets
        /// it.
        /// </summary>
        private static bool outputEnabled;

        /// <summary>
        /// Subscribes before registering commands, so the first root-node request issued from the
        /// new level already has its reply handlers attached.
        /// </summary>
        public static void ReplaceBuilder(CmdLevel parentLevel)
        {
            SubscribeToDebugger();
            RegisterCommands(parentLevel);
        }

        private static void RegisterCommands(CmdLevel parentLevel)
        {
            var debugLevel = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");
            debugLevel.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", EnableTerminalOutput, new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));
            debugLevel.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", GetRootFunctionGroupNode));
            debugLevel.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", GetRootControlGroupNode));
            parentLevel.AddCmd(debugLevel);
        }

        private static void SubscribeToDebugger()
        {
            Singleton<GroupDebugger>.Instance.NodeDataUpdated += OnNodeDataUpdated;
            Singleton<GroupDebugger>.Instance.StatusUpdated += OnStatusUpdated;
        }

        private static void OnNodeDataUpdated(object sender, GroupTreeNodeData nodeData)
        {
            if (NetworkInvoker.outputEnabled)
            {
                Console.WriteLine(nodeData);
            }
        }

        private static void OnStatusUpdated(object sender, string status)
        {
            if (NetworkInvoker.outputEnabled)
            {
                Console.WriteLine(status);
            }
        }

        private static void EnableTerminalOutput(UserArgumentValues arguments)
        {
            var enabled = false;
            // If the Enabled value cannot be read as a boolean, the flag keeps its previous value.
            if (arguments.GetBoolValueForArgument("Enabled", out enabled))
            {
                NetworkInvoker.outputEnabled = enabled;
            }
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
