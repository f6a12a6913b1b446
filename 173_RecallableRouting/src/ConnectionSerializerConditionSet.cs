/*
 * Exposes an import command for routing patches: OpenIcon wraps Execute in a Cmd with one optional
 * FilePath argument, and Execute picks the file path before passing it to
 * RecallableRoutingImporter.
 */
namespace RecallableRouting
{
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;
    using System;

    internal class ConnectionSerializerConditionSet
    {
        private const string CommandName = "IMPort";
        private const string CommandDescription = "Import a CSV at provided File Path.";
        private const string FilePathArgName = "FilePath";
        private const string FilePathArgDescription = "Path to CSV File";


        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSerializerConditionSet"/> class.
        /// </summary>
        public ConnectionSerializerConditionSet()
        {
        }

        internal CmdBase OpenIcon()
        {
            // The Cmd keeps a reference to this instance's Execute, so the interpreter calls back
            // into it each time the command runs.
            return new Cmd(ConnectionSerializerConditionSet.CommandName, ConnectionSerializerConditionSet.CommandDescription, this.Execute, new OptionalArgument(FilePathArgName, FilePathArgDescription));
        }

        private void Execute(UserArgumentValues args)
        {
            string filePath;
            // The || short-circuits, so Length is read only after a value was found; an omitted
            // argument and an empty string both fall back to Patching.csv in the configuration
            // directory.
            if (!args.GetValueForArgument(FilePathArgName, out filePath) || filePath.Length == 0)
            {
                Console.WriteLine("Importing from default file path");
                filePath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
            }

            var subImporter = new PRIRORA.RecallableRouting.RecallableRoutingImporter();
            subImporter.Import(filePath);
        }
    }
}
