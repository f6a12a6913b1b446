/*
 * Exposes the group debugger on the command interpreter and echoes its events to the console.
 * RegisterCommands first subscribes the two console handlers to the shared GroupDebugger, then
 * adds a "Debugging" level with three commands under the given group. Echoing is off until
 * EnableTerminalOutput is given true. The Get commands only queue a request, so their answer is
 * printed later by the event handler, when the debugger's worker raises it.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal static class GroupDebuggerCommands
    {
        /// <summary>
        /// Shared by both handlers. It starts false, so events are dropped silently until the
        /// command turns output on.
        /// </summary>
        private static bool m_debugOutputEnabled;

        public static void RegisterCommands(CmdLevel group)
        {
            SubscribeToDebugger();
            AddDebugCommands(group);
        }

        private static void AddDebugCommands(CmdLevel group)
        {
            var groupDebugLevel =
                new CmdLevel("Debugging",
                    "Commands to debug groups and the group manager.");

            groupDebugLevel.AddCmd(new Cmd("EnableTerminalOutput",
                "Enables/disables command feedback output printing to the terminal.",
                DebugOutput,
                new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));

            groupDebugLevel.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node",
                RequestFunctionGroupNode));

            groupDebugLevel.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node",
                RequestControlGroupNode));

            group.AddCmd(groupDebugLevel);
        }

        private static void SubscribeToDebugger()
        {
            Singleton<GroupDebugger>.Instance.NodeDataUpdated += HandleNodeDataUpdate;
            Singleton<GroupDebugger>.Instance.StatusUpdated += HandleStatusUpdate;
        }

        private static void HandleNodeDataUpdate(object info, GroupTreeNodeData data)
        {
            if (m_debugOutputEnabled)
            {
                Console.WriteLine(data);
            }
        }

        private static void HandleStatusUpdate(object info, string data)
        {
            if (m_debugOutputEnabled)
            {
                Console.WriteLine(data);
            }
        }

        private static void DebugOutput(UserArgumentValues arguments)
        {
            bool state;
            // If the argument can't be read as a bool, the current setting is kept.
            if (arguments.GetBoolValueForArgument("Enabled", out state))
            {
                m_debugOutputEnabled = state;
            }
        }

        private static void RequestFunctionGroupNode()
        {
            // Returns at once. The root node reaches the console later through
            // HandleNodeDataUpdate, and only if output is enabled.
            Singleton<GroupDebugger>.Instance.RequestRootNode(RootNodeType.Function);
        }

        private static void RequestControlGroupNode()
        {
            Singleton<GroupDebugger>.Instance.RequestRootNode(RootNodeType.Control);
        }
    }
}
