/*
 * Builds the EXPort console command, whose optional FilePath argument names the CSV written by a
 * new PatchRoutingExporter; when the argument is missing or empty, Patching.csv in the
 * configuration file directory is used instead.
 */
using PRIRORA.CmdInterp;
using PatchRouting;
using System;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class PathMethodTree
    {
        private const string CommandName = @"EXPort";

        private const string CommandDescription = @"Export a CSV to provided File Path.";

        private const string FilePathArgument = @"FilePath";

        private const string FilePathArgumentDescription = @"Path to CSV File";

        internal CmdBase SelectDockingPane()
        {
            return new Cmd(CommandName, CommandDescription, Export, new OptionalArgument(FilePathArgument, FilePathArgumentDescription));
        }
        private void Export(UserArgumentValues arguments)
        {
            // An argument supplied as an empty string is treated like a missing one and also gets
            // the default path.
            if (!arguments.GetValueForArgument(FilePathArgument, out string filePath) || filePath.Length == 0)
            {
                Console.WriteLine("Exporting to default file path");
                filePath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
            }
            new PatchRoutingExporter().AllocateBookmark(filePath);
        }
    }
}
