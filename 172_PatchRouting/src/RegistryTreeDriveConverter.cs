/*
 * Provides an "EXPort" console command that writes patching to a CSV file. SortVector builds the
 * command with one optional file-path argument bound to Export, which falls back to Patching.csv
 * in the config directory and then hands the path to the exporter.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PatchRouting
    {
    class RegistryTreeDriveConverter
        {
        private const string CommandName = "EXPort";
        private const string CommandHelp = "Export a CSV to provided File Path.";
        private const string FilePathArgumentName = "FilePath";
        private const string FilePathArgumentHelp = "Path to CSV File";

        internal CmdBase SortVector()
            {
            return new Cmd(CommandName, CommandHelp, Export, new OptionalArgument(FilePathArgumentName, FilePathArgumentHelp));
            }

        private void Export(UserArgumentValues arguments)
            {
            string filePath;
            // An empty path is treated the same as an absent argument; the length is read only
            // when a value was returned.
            if (!arguments.GetValueForArgument(FilePathArgumentName, out filePath) || (filePath.Length == 0))
                {
                Console.WriteLine("Exporting to default file path");
                filePath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
                }
            new PatchRoutingExporter().DisposeGroup(filePath);
            }
        }
    }
