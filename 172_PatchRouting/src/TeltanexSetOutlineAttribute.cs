/*
 * Registers an "EXPort" console command with an optional file path and hands the path to
 * PatchRoutingExporter. A missing or empty path prints a notice and falls back to Patching.csv in
 * the configuration directory.
 */
using System;

using PRIRORA.TalbeVik;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO;
using PRIRORA.PatchRouting;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    /// <summary>
    /// Implements console commands for persisting patch routing using CSV file.
    /// </summary>
    class TeltanexSetOutlineAttribute
    {
        private const string Command = "EXPort";
        private const string Help = "Export a CSV to provided File Path.";
        private const string ArgumentName = "FilePath";
        private const string ArgumentHelp = "Path to CSV File";

        internal CmdBase CopyBuilder()
        {
            return new Cmd(
                Command,
                Help,
                Execute,
                new OptionalArgument(ArgumentName, ArgumentHelp));
        }

        private void Execute(UserArgumentValues arguments)
        {
            string path;

            // The Length check runs only after a successful lookup, so a missing argument never
            // reaches path.Length.
            if (!arguments.GetValueForArgument(ArgumentName, out path) || path.Length == 0)
            {
                Console.WriteLine("Exporting to default file path");
                path = SystemFilePaths.ConfigFileDir + (@"\" + "Patching.csv");
            }
            
            new PatchRoutingExporter().RegisterTreeNode(path);
        }
    }
}
