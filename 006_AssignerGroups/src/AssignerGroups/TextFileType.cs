/*
 * Adds a Debugging command level to the command interpreter and prints the deployment queue's
 * status messages and node data to the console when output is enabled. PublishAssistant attaches
 * the two console handlers before it registers the commands. GetRootFGNode and GetRootCGNode only
 * queue requests, and their results come back through those same handlers. Printing is off at
 * first because the flag defaults to false, and the EnableTerminalOutput command switches it.
 */
namespace PRIRORA.AssignerGroups
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;

    static class TextFileType
    {
        public static void PublishAssistant(CmdLevel rootLevel)
        {
            SubscribeToQueue();

            RegisterCommands(rootLevel);
        }

        private static void RegisterCommands(CmdLevel rootLevel)
        {
            var debuggerLevel = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");
            debuggerLevel.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", EnableTerminalOutput,
                                          new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));
            debuggerLevel.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", GetRootFunctionGroupNode));
            debuggerLevel.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", GetRootControlGroupNode));

            rootLevel.AddCmd(debuggerLevel);
        }

        private static void SubscribeToQueue()
        {
            Singleton<DeploymentQueue>.Instance.activeOutput += OnNodeData;
            Singleton<DeploymentQueue>.Instance.nextMessage += OnStatusMessage;
        }
        private static void OnNodeData(object sender, GroupTreeNodeData e)
        {
            // Runs on whichever thread raised the event. For node data, WriteLine prints ToString,
            // which the base data class formats as the type name and guid.
            if(m_outputDetailedGroupDebugging)
                System.Console.WriteLine(e);
        }
        private static void OnStatusMessage(object sender, string e)
        {
            if(m_outputDetailedGroupDebugging)
                System.Console.WriteLine(e);
        }
        private static void EnableTerminalOutput(UserArgumentValues userArgument)
        {
            bool useTerminalOutput;
            // If the Enabled argument can't be read as a boolean, the current setting stays as it
            // is.
            if (userArgument.GetBoolValueForArgment("Enabled", out useTerminalOutput))
                m_outputDetailedGroupDebugging = useTerminalOutput;
        }

        private static bool m_outputDetailedGroupDebugging;

        private static void GetRootFunctionGroupNode()
        {
            Singleton<DeploymentQueue>.Instance.OpenCommand(RootNodeType.Function);
        }
        private static void GetRootControlGroupNode()
        {
            Singleton<DeploymentQueue>.Instance.OpenCommand(RootNodeType.Control);
        }
    }
}
