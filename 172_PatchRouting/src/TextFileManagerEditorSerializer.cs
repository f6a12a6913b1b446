/*
 * Defines the console export command. LoadMenu builds a command with one optional FilePath
 * argument and binds it to Export. Export resolves the path and passes it to a
 * PatchRoutingExporter.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    class TextFileManagerEditorSerializer
    {
        private const string commandName = "EXPort";
        private const string commandDescription = "Export a CSV to provided File Path.";
        private const string filePathArgument = "FilePath";
        private const string filePathDescription = "Path to CSV File";

        internal CmdBase LoadMenu()
        {
            return new Cmd(commandName, commandDescription, Export, new OptionalArgument(filePathArgument, filePathDescription));
        }

        private void Export(UserArgumentValues arguments)
        {
            // An absent argument and an empty string both fall back to Patching.csv in the config
            // file directory, the same default the import command reads.
            if (!arguments.GetValueForArgument(filePathArgument, out var filePath) || filePath.Length == 0)
            {
                Console.WriteLine("Exporting to default file path");
                filePath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
            }
            new PatchRoutingExporter().GenerateAssembly(filePath);
        }
    }
}
