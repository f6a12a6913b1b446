/*
 * Defines the console import command. LoadMenu builds a command with one optional FilePath
 * argument and binds it to Import. Import resolves the path and passes it to a
 * PatchRoutingImporter.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    class EmulatorLoaderEditorSerializer
    {
        private const string commandName = "IMPort";
        private const string commandDescription = "Import a CSV at provided File Path.";
        private const string filePathArgument = "FilePath";
        private const string filePathDescription = "Path to CSV File";

        internal CmdBase LoadMenu()
        {
            return new Cmd(commandName, commandDescription, Import, new OptionalArgument(filePathArgument, filePathDescription));
        }

        private void Import(UserArgumentValues arguments)
        {
            // An absent argument and an empty string both fall back to the default path. With the
            // default, Import reads Patching.csv in the config file directory.
            if (!arguments.GetValueForArgument(filePathArgument, out var filePath) || filePath.Length == 0)
            {
                Console.WriteLine("Importing from default file path");
                filePath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
            }
            new PatchRoutingImporter().LoadMenu(filePath);
        }
    }
}
