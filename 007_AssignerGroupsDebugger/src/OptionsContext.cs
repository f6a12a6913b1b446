/*
 * Adds a "Debugging" command level under a given parent level and sends the GroupDebugger
 * singleton's update events to optional console printing. ReplacePage first subscribes the two
 * handlers and then registers the commands. EnableTerminalOutput sets a static flag that both
 * handlers check. The remaining two commands ask the debugger for the function or control root
 * node.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    static class OptionsContext
    {
        /// <summary>
        /// Starts false, so nothing is printed until EnableTerminalOutput runs with a true value.
        /// </summary>
        private static bool terminalOutputEnabled;

        public static void ReplacePage(CmdLevel parentLevel)
        {
            SubscribeToDebugger();
            AddDebugCommands(parentLevel);
        }

        private static void AddDebugCommands(CmdLevel parentLevel)
        {
            var debugLevel = new CmdLevel("Debugging",
                "Commands to debug groups and the group manager.");
            debugLevel.AddCmd(new Cmd("EnableTerminalOutput",
                "Enables/disables command feedback output printing to the terminal.",
                EnableTerminalOutput, new MandatoryArgument("Enabled",
                    "Whether output should be enabled or not.")));
            debugLevel.AddCmd(new Cmd("GetRootFGNode",
                                            "Returns the root FunctionGroup node",
                                            GetRootFunctionGroupNode));
            debugLevel.AddCmd(new Cmd("GetRootCGNode",
                                            "Returns the root ControlGroup node",
                                            GetRootControlGroupNode));
            parentLevel.AddCmd(debugLevel);
        }

        /// <summary>
        /// Each call adds another pair of handlers, so calling ReplacePage twice prints every
        /// message twice.
        /// </summary>
        private static void SubscribeToDebugger()
        {
            Singleton<GroupDebugger>.Instance.NodeDataUpdated += OnNodeDataUpdated;
            Singleton<GroupDebugger>.Instance.StatusUpdated += OnStatusUpdated;
        }

        private static void OnNodeDataUpdated(object sender, GroupTreeNodeData nodeData)
        {
            if (terminalOutputEnabled)
            {
                // Console.WriteLine(object) prints the node data's ToString result.
                Console.WriteLine(nodeData);
            }
        }

        private static void OnStatusUpdated(object sender, string status)
        {
            if (terminalOutputEnabled)
            {
                Console.WriteLine(status);
            }
        }

        /// <summary>
        /// When GetBoolValueForArgument returns false, the flag keeps its current value.
        /// </summary>
        private static void EnableTerminalOutput(UserArgumentValues arguments)
        {
            bool enabled;
            if (arguments.GetBoolValueForArgument("Enabled", out enabled))
            {
                terminalOutputEnabled = enabled;
            }
        }

        /// <summary>
        /// The debugger is asked for the root of type Function; GetRootControlGroupNode does the
        /// same for Control.
        /// </summary>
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
