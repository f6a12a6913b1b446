/*
 * Defines the console command "IMPort" with an optional FilePath argument. When it runs, it
 * imports routing from that CSV through RecallableRoutingImporter. If the argument is missing or
 * empty, it uses Patching.csv in the config directory instead.
 */
namespace RecallableRouting
{
    using System;
    using PRIRORA.CmdInterp;
    using PRIRORA.RecallableRouting;
    using PRIRORA.UtilsLib;

    internal class ProcessLayoutDatabaseEditor
    {
        private const string CommandName = "IMPort";
        private const string CommandHelp = "Import a CSV at provided File Path.";
        private const string FilePathArgName = "FilePath";
        private const string FilePathArgHelp = "Path to CSV File";

        public ProcessLayoutDatabaseEditor()
        {
        }

        /// <summary>
        /// Builds a new command object on each call, with Import bound as its handler.
        /// </summary>
        internal CmdBase BatchBuildMemory()
        {
            return new PRIRORA.CmdInterp.Cmd(CommandName, CommandHelp, Import, new OptionalArgument(FilePathArgName, FilePathArgHelp));
        }

        private void Import(UserArgumentValues args)
        {
            string name;
            // The Length check runs only when the argument was found. Either a missing or an empty
            // value falls back to the default path.
            if (!args.GetValueForArgument(FilePathArgName, out name) || name.Length == 0)
            {
                Console.WriteLine("Importing from default file path");
                name = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
            }

            new RecallableRoutingImporter().BatchBuildMemory(name);
        }
    }
}
