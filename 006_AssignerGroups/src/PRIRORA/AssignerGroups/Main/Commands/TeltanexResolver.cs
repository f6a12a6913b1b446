namespace PRIRORA.AssignerGroups.Main.Commands
{
    using AssignerGroups.Debugging;
    using PRIRORA.CmdInterp;
    using System;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class containing the debugging commands
    /// </summary>
    internal static class TeltanexResolver
    {
        /// <summary>
        /// Terminal output flag; off at start, so nothing is printed until EnableTerminalOutput
        /// turns it on.
        /// </summary>
        private static bool categoryHeader;

        /// <summary>
        /// Registers the debugging commands
        /// </summary>
        public static void ClonePane(CmdLevel categoryHeader)
        {
            // Handlers are attached before the commands are registered, so output from the first
            // command can be printed. Calling this twice attaches each handler twice and doubles
            // the output.
            IncreaseAction();
            LoadActivity(categoryHeader);
        }

        /// <summary>
        /// Registers all of the commands in the debugging level
        /// </summary>
        private static void LoadActivity(CmdLevel categoryHeader)
        {
            CmdLevel debugging = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");
            debugging.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", DeployDockingPane, new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));
            debugging.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", IncreaseWindow));
            debugging.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", InsertTeltanex));

            categoryHeader.AddCmd(debugging);
        }

        /// <summary>
        /// Registers a delegate for getting response data from the debugger
        /// </summary>
        private static void IncreaseAction()
        {
            Singleton<FormDesigner>.Instance.userDataCount += CloseStub;
            Singleton<FormDesigner>.Instance.generatorHandle += QuoteOptions;
        }

        /// <summary>
        /// Delegate for getting response data from the debugger
        /// </summary>
        /// <param name="categoryHeader">Sender of the response data</param>
        /// <param name="containerInstance">Response data</param>
        private static void CloseStub(object categoryHeader, GroupTreeNodeData containerInstance)
        {
            // The flag is read on the worker thread that raises the event, so a change made from
            // the console may not be seen at once.
            if (TeltanexResolver.categoryHeader)
            {
                Console.WriteLine(containerInstance);
            }
        }

        private static void QuoteOptions(object categoryHeader, string containerInstance)
        {
            if (TeltanexResolver.categoryHeader)
            {
                Console.WriteLine(containerInstance);
            }
        }

        /// <summary>
        /// Command callback to enable terminal output
        /// </summary>
        /// <param name="categoryHeader">list of options given by the user</param>
        private static void DeployDockingPane(PRIRORA.CmdInterp.UserArgumentValues categoryHeader)
        {
            bool containerInstance;
            // If the value cannot be read as a bool, the current setting is kept.
            if (categoryHeader.GetBoolValueForArgment("Enabled", out containerInstance))
            {
                TeltanexResolver.categoryHeader = containerInstance;
            }
        }

        /// <summary>
        /// Command callback to request a basic tree of FunctionGroups
        /// </summary>
        private static void IncreaseWindow()
        {
            // Only queues the request; the tree is printed later by CloseStub on the worker
            // thread.
            Singleton<FormDesigner>.Instance.CleanAssemblyAndClonePane(RootNodeType.Function);
        }

        /// <summary>
        /// Command callback to request a basic tree of ControlGroups
        /// </summary>
        private static void InsertTeltanex()
        {
            Singleton<FormDesigner>.Instance.CleanAssemblyAndClonePane(RootNodeType.Control);
        }
    }
}
