/*
 * Exposes an export command for routing patches: OpenIcon wraps Execute in a Cmd with one optional
 * FilePath argument, and Execute picks the file path before passing it to
 * RecallableRoutingExporter.
 */
namespace RecallableRouting
{
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;
    using System;

    internal class TextFileTableConditionSet
    {
        private const string CommandName = "EXPort";
        private const string CommandDescription = "Export a CSV to provided File Path.";
        private const string FilePathArgName = "FilePath";
        private const string FilePathArgDescription = "Path to CSV File";

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileTableConditionSet"/> class.
        /// </summary>
        public TextFileTableConditionSet()
        {
        }

        internal CmdBase OpenIcon()
        {
            return new Cmd(TextFileTableConditionSet.CommandName, TextFileTableConditionSet.CommandDescription, this.Execute, new OptionalArgument(FilePathArgName, FilePathArgDescription));
        }

        private void Execute(UserArgumentValues args)
        {
            string filePath;
            // The || short-circuits, so Length is read only after a value was found; a missing or
            // empty FilePath both fall back to Patching.csv in the configuration directory, the
            // same default the import command reads.
            if (!args.GetValueForArgument(TextFileTableConditionSet.FilePathArgName, out filePath) || filePath.Length == 0)
            {
                Console.WriteLine("Exporting to default file path");
                filePath = SystemFilePaths.ConfigFileDir + @"\Patching.csv";
            }

            var subExporter = new PRIRORA.RecallableRouting.RecallableRoutingExporter();
            subExporter.Export(filePath);
        }
    }
}
