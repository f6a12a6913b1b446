/*
 * Builds the IMPort console command, which takes one optional FilePath argument and hands the path
 * to a new PatchRoutingImporter; a missing or empty argument falls back to Patching.csv in the
 * configuration file directory.
 */
using PRIRORA.CmdInterp;
using PatchRouting;
using System;
using System.Linq;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class DeploymentScopeMethodTree
    {
        private const string CommandName = @"IMPort";

        private const string CommandDescription = @"Import a CSV at provided File Path.";

        private const string FilePathArgument = @"FilePath";

        private const string FilePathArgumentDescription = @"Path to CSV File";

        public DeploymentScopeMethodTree() { }

        internal CmdBase SelectDockingPane()
        {
            return new Cmd(CommandName, CommandDescription, Import, new OptionalArgument(FilePathArgument, FilePathArgumentDescription));
        }

        private void Import(UserArgumentValues arguments)
        {
            // The length check after a successful lookup means an argument given as an empty
            // string also takes the default path, with the same console notice.
            if (!arguments.GetValueForArgument(FilePathArgument, out string filePath) || filePath.Length == 0)
            {
                Console.WriteLine("Importing from default file path");
                filePath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
            }
            new PatchRoutingImporter().SelectDockingPane(filePath);
        }
    }
}
