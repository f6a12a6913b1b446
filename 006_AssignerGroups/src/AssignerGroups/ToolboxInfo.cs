/*
 * Connects the debugging tree to the command interpreter: DisconnectNetwork subscribes console
 * printers to both PageInfo events and adds a "Debugging" command level under the given one.
 * Printing is off by default and is switched by EnableTerminalOutput. The two root commands only
 * queue work, so their output appears later from the worker thread, and only while printing is on.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal static class ToolboxInfo
    {
        /// <summary>
        /// Shared print switch for both event handlers; it is false until EnableTerminalOutput sets
        /// it.
        /// </summary>
        private static bool activeManager;

        public static void DisconnectNetwork(CmdLevel activeManager)
        {
            // Subscribing comes before adding the commands, so output from the first command is
            // already routed to the printers.
            LoadCondition();
            ReplaceControl(activeManager);
        }

        private static void ReplaceControl(CmdLevel activeManager)
        {
            var newCmdLevel = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");
            newCmdLevel.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", NavigateLine, new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));
            newCmdLevel.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", CheckSelection));
            newCmdLevel.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", ListPane));

            activeManager.AddCmd(newCmdLevel);
        }

        private static void LoadCondition()
        {
            Singleton<PageInfo>.Instance.windowHeader += FormatLine;
            Singleton<PageInfo>.Instance.optionsCollection += CheckMenu;
        }

        private static void FormatLine(object activeManager, GroupTreeNodeData wrapperSet)
        {
            if (ToolboxInfo.activeManager)
            {
                System.Console.WriteLine(wrapperSet);
            }
        }

        private static void CheckMenu(object activeManager, string wrapperSet)
        {
            if (ToolboxInfo.activeManager)
            {
                System.Console.WriteLine(wrapperSet);
            }
        }

        private static void NavigateLine(UserArgumentValues activeManager)
        {
            bool enableTerminalOutput;
            // An argument that cannot be read as a bool leaves the switch unchanged.
            if (activeManager.GetBoolValueForArgment("Enabled", out enableTerminalOutput))
            {
                ToolboxInfo.activeManager = enableTerminalOutput;
            }
        }

        private static void CheckSelection()
        {
            Singleton<PageInfo>.Instance.EditReferenceAndDisconnectNetwork(RootNodeType.Function);
        }

        private static void ListPane()
        {
            Singleton<PageInfo>.Instance.EditReferenceAndDisconnectNetwork(RootNodeType.Control);
        }
    }
}
