/*
 * Adds the group-debugging console commands and prints DialogFactory results to the console.
 * ExtractControl first subscribes to DialogFactory's NodeChildData and DisplayStatus events, then
 * adds a "Debugging" command level with three commands under the given parent. Printing stays off
 * until EnableTerminalOutput turns it on, and both handlers check that flag. The root-node
 * commands only queue requests, so their output appears later from the factory's worker thread.
 */
namespace PRIRORA.AssignerGroups
{
    using System;
    using PRIRORA.AssignerGroups;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The group and function node commands to be called from the debugger command console.
    /// </summary>
    static internal class OptionsContext
    {
        /// <summary>
        /// Enable or disable terminal output
        /// </summary>
        static private bool sOutputEnabled;

        /// <summary>
        /// Process all commands and register to events
        /// </summary>
        /// <param name="outputID">The global base commands parent command. Pass to parent to extend command base</param>
        public static void ExtractControl(CmdLevel outputID)
        {
            // Each call subscribes again, so calling ExtractControl twice prints every message
            // twice.
            InsertXmlFile();

            EnableQueue(outputID);
        }

        private static void EnableQueue(CmdLevel outputID)
        {
            var displayFunction = new CmdLevel("Debugging", "Commands to debug groups and the group manager.");
            displayFunction.AddCmd(new Cmd("EnableTerminalOutput", "Enables/disables command feedback output printing to the terminal.", SortStream, new MandatoryArgument("Enabled", "Whether output should be enabled or not.")));
            displayFunction.AddCmd(new Cmd("GetRootFGNode", "Returns the root FunctionGroup node", DisconnectStub));
            displayFunction.AddCmd(new Cmd("GetRootCGNode", "Returns the root ControlGroup node", TestEmulator));

            outputID.AddCmd(displayFunction);
        }

        static private void InsertXmlFile()
        {
            Singleton<DialogFactory>.Instance.NodeChildData += BatchBuildMemory;
            Singleton<DialogFactory>.Instance.DisplayStatus += JoinCondition;
        }

        static private void BatchBuildMemory(object outputID, GroupTreeNodeData firstLog)
        {
            if (sOutputEnabled)
            {
                // Relies on the data type's ToString for the text shown.
                Console.WriteLine(firstLog);
            }
        }

        static private void JoinCondition(object outputID, string firstLog)
        {
            if (sOutputEnabled)
            {
                Console.WriteLine(firstLog);
            }
        }

        static private void SortStream(UserArgumentValues outputID)
        {
            bool enable;
            // If the argument can't be read as a bool, the current setting stays unchanged.
            if (outputID.GetBoolValueForArgment("Enabled", out enable))
            {
                sOutputEnabled = enable;
            }
        }

        static private void DisconnectStub()
        {
            // Nothing is printed unless the factory's worker thread has been started with
            // ClearLine.
            Singleton<DialogFactory>.Instance.ProcessStore(RootNodeType.Function);
        }

        static private void TestEmulator()
        {
            Singleton<DialogFactory>.Instance.ProcessStore(RootNodeType.Control);
        }
    }
}
