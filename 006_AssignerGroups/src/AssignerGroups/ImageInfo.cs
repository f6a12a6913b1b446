/*
 * Adds a "Debugging" command level to the interpreter and prints the ActivityHelper singleton's
 * results and progress messages to the console. AddCommands both subscribes to the helper's events
 * and registers three commands. The root-node commands only queue requests, so their answers
 * arrive later on the worker thread. Those answers are printed only while terminal output is
 * switched on.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal static class ImageInfo
    {
        /// <summary>
        /// Starts false, so nothing is printed until EnableTerminalOutput is run with true.
        /// </summary>
        private static bool _terminalOutputEnabled;

        /// <summary>
        /// Each call adds another pair of event subscriptions, so calling it twice would print
        /// every line twice.
        /// </summary>
        public static void AddCommands(CmdLevel parentCmdLevel)
        {
            SubscribeToEvents();
            CreateCommands(parentCmdLevel);
        }

        private static void CreateCommands(CmdLevel parentCmdLevel)
        {
            CmdLevel assignerCmdLevel = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");
            assignerCmdLevel.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", EnableTerminalOutput, new Argument[] { new MandatoryArgument("Enabled", "Whether output should be enabled or not.") }));
            assignerCmdLevel.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", GetRootFunctionGroupNode));
            assignerCmdLevel.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", GetRootControlGroupNode));
            parentCmdLevel.AddCmd(assignerCmdLevel);
        }

        private static void SubscribeToEvents()
        {
            Singleton<ActivityHelper>.Instance.GroupDataChanged += OnGroupDataChanged;
            Singleton<ActivityHelper>.Instance.NotifyMessage += OnNotifyMessage;
        }

        private static void OnGroupDataChanged(object sender, GroupTreeNodeData groupTreeNodeData)
        {
            if (_terminalOutputEnabled)
            {
                Console.WriteLine(groupTreeNodeData);
            }
        }

        private static void OnNotifyMessage(object sender, string message)
        {
            if (_terminalOutputEnabled)
            {
                Console.WriteLine(message);
            }
        }

        /// <summary>
        /// If the argument cannot be read as a bool, the current setting is left unchanged.
        /// </summary>
        private static void EnableTerminalOutput(UserArgumentValues arguments)
        {
            if (arguments.GetBoolValueForArgment("Enabled", out bool enabled))
            {
                _terminalOutputEnabled = enabled;
            }
        }

        /// <summary>
        /// Queues the request and returns at once. The root's data is printed by OnGroupDataChanged
        /// only if output is enabled.
        /// </summary>
        private static void GetRootFunctionGroupNode()
        {
            Singleton<ActivityHelper>.Instance.RequestRootNode(RootNodeType.Function);
        }

        private static void GetRootControlGroupNode()
        {
            Singleton<ActivityHelper>.Instance.RequestRootNode(RootNodeType.Control);
        }
    }
}
