/*
 * Adds a "Debugging" command level under a parent level and echoes GroupDebugger node data and
 * status messages to the console. Echoing happens only after EnableTerminalOutput turns it on. The
 * two root commands ask the GroupDebugger singleton for the function or control root node; the
 * reply comes back through the NodeDataUpdated handler.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
namespace AssignerGroups.Debugger {
    
    
    internal static class PathContext {
        
        /// <summary>
        /// Starts false, so nothing is printed until the command enables it.
        /// </summary>
        private static bool outputEnabled;

        /// <summary>
        /// Each call subscribes the handlers again, so calling it twice prints every message twice.
        /// </summary>
        public static void ReplaceDomain(CmdLevel parentLevel) {
            SubscribeEvents();
            RegisterCommands(parentLevel);
        }

        private static void RegisterCommands(CmdLevel parentLevel) {
            CmdLevel level = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");
            level.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", EnableTerminalOutput, new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));
            level.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", GetRootFunctionGroupNode));
            level.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", GetRootControlGroupNode));
            parentLevel.AddCmd(level);
        }

        private static void SubscribeEvents() {
            Singleton<GroupDebugger>.Instance.NodeDataUpdated += OnNodeDataUpdated;
            Singleton<GroupDebugger>.Instance.StatusUpdated += OnStatusUpdated;
        }

        private static void OnNodeDataUpdated(object sender, GroupTreeNodeData nodeData) {
            if (outputEnabled) {
                Console.WriteLine(nodeData);
            }
        }

        private static void OnStatusUpdated(object sender, string status) {
            if (outputEnabled) {
                Console.WriteLine(status);
            }
        }

        private static void EnableTerminalOutput(UserArgumentValues args) {
            bool enabled;
            // If the argument cannot be read as a bool, the current setting stays as it was.
            if (args.GetBoolValueForArgument("Enabled", out enabled)) {
                outputEnabled = enabled;
            }
        }

        private static void GetRootFunctionGroupNode() {
            Singleton<GroupDebugger>.Instance.RequestRootNode(RootNodeType.Function);
        }

        private static void GetRootControlGroupNode() {
            Singleton<GroupDebugger>.Instance.RequestRootNode(RootNodeType.Control);
        }
    }
}
