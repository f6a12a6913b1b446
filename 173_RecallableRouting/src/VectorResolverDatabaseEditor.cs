/*
 * Defines the console command "EXPort" with an optional FilePath argument. It writes the current
 * routing as CSV through RecallableRoutingExporter. If the argument is missing or empty, it uses
 * Patching.csv in the config directory, the same default file the import command reads.
 */
namespace RecallableRouting
{
    using System;
    using PRIRORA.CmdInterp;
    using PRIRORA.RecallableRouting;
    using PRIRORA.UtilsLib;

    internal class VectorResolverDatabaseEditor
    {
        private const string CommandName = "EXPort";
        private const string CommandHelp = "Export a CSV to provided File Path.";
        private const string FilePathArgName = "FilePath";
        private const string FilePathArgHelp = "Path to CSV File";

        public VectorResolverDatabaseEditor()
        {
        }

        /// <summary>
        /// Builds a new command object on each call, with Export bound as its handler.
        /// </summary>
        internal CmdBase BatchBuildMemory()
        {
            return new PRIRORA.CmdInterp.Cmd(CommandName, CommandHelp, Export, new OptionalArgument(FilePathArgName, FilePathArgHelp));
        }

        private void Export(UserArgumentValues args)
        {
            string name;
            // The Length check runs only when the argument was found. Either a missing or an empty
            // value selects the default path.
            if (!args.GetValueForArgument(FilePathArgName, out name) || name.Length == 0)
            {
                Console.WriteLine("Exporting to default file path");
                name = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
            }

            new RecallableRoutingExporter().JoinCondition(name);
        }
    }
}
