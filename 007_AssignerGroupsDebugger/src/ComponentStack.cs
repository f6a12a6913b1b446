using System;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal static class ComponentStack
    {
        //True if the state of the Debugger object is something it should relate to the user
        private static bool outputEnabled = false;

        //Register with UserCmdMgr
        public static void PublishLine(CmdLevel parentLevel)
        {
            //Register with Debugger events
            RegisterEvents();

            //Register commands with Debugger
            RegisterCommands(parentLevel);
        }

        //Register commands with the Debugger CmdInterp CmdLevel
        private static void RegisterCommands(CmdLevel parentLevel)
        {
            CmdLevel level = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");

            //Debugging
            level.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", new CmdArgsDelegate(EnableTerminalOutput),
                new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));

            level.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", new CmdDelegate(GetRootFunctionGroupNode)));
            level.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", new CmdDelegate(GetRootControlGroupNode)));


            //Add command level to the given one as a subcommand
            parentLevel.AddCmd(level);
        }

        //Set-up events
        private static void RegisterEvents()
        {
            //Print any message about groups in the network
            PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.NodeDataUpdated += OnNodeDataUpdated;

            //Just print any event messages
            PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.StatusUpdated += OnStatusUpdated;
        }

        //Callback for Debugger.NodeDataUpdated event
        private static void OnNodeDataUpdated(object sender, GroupTreeNodeData nodeData)
        {
            if (outputEnabled)
            {
                // The node data is printed through its ToString.
                Console.WriteLine(nodeData);
            }
        }

        //Callback for Debugger.StatusUpdated event
        private static void OnStatusUpdated(object sender, string status)
        {
            if (outputEnabled)
            {
                Console.WriteLine(status);
            }
        }

        //Callbacks to commands
        private static void EnableTerminalOutput(UserArgumentValues arguments)
        {
            bool enabled;

            // If the argument is missing or is not a bool, the current setting is left unchanged.
            if (arguments.GetBoolValueForArgument("Enabled", out enabled))
            {
                outputEnabled = enabled;
            }
        }

        private static void GetRootFunctionGroupNode()
        {
            //request Function Group Root Node
            PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.RequestRootNode(PRIRORA.AssignerGroups.RootNodeType.Function);
        }

        private static void GetRootControlGroupNode()
        {
            //request Control Group Root Node
            PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.RequestRootNode(PRIRORA.AssignerGroups.RootNodeType.Control);
        }
    }
}
