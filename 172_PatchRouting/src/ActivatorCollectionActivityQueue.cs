using System;
using PRIRORA.TempestUtils;
using PRIRORA.CmdInterp;
using PRIRORA.PatchRouting;

namespace PatchRouting
{
    /// <summary>
    /// PatchRouting emulator command to import a CSV from file on disk.
    /// </summary>
    // ReSharper disable InconsistentNaming
    internal class ActivatorCollectionActivityQueue
    {
        private const string CommandName = "IMPort";
        private const string CommandHelp = "Import a CSV at provided File Path.";
        private const string FilePathArgName = "FilePath";
        private const string FilePathArgHelp = "Path to CSV File";

        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Construct an instance.
        /// </summary>
        public ActivatorCollectionActivityQueue()
        {
        }

        internal CmdBase ConnectEmulator()
        {
            // The file path argument is optional, so the command is accepted with no arguments and
            // the handler supplies the default.
            return new Cmd(CommandName, CommandHelp,
                OnImportCommand,
                new OptionalArgument(FilePathArgName, FilePathArgHelp));
        }
        /// <summary>
        /// Handle command text found by Cmd class.
        /// </summary>
        /// <param name="args"></param>
        private void OnImportCommand(UserArgumentValues args)
        {
            // A missing argument and an empty one both fall back to the default file, so "IMPort"
            // with no path and "IMPort ''" behave the same.
            if (!args.GetValueForArgument(FilePathArgName, out string filePath) || filePath.Length == 0)
            {
                Console.WriteLine("Importing from default file path");
                // The default is Patching.csv under the config file directory, for example
                // ConfigFileDir "C:\cfg" gives "C:\cfg\Patching.csv".
                filePath = PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir + @"\Patching.csv";
            }
            new PatchRoutingImporter().ConnectEmulator(filePath);
        }
    }
}
