/*
 * Registers an "IMPort" console command with an optional file path and hands the path to
 * PatchRoutingImporter. A missing or empty path prints a notice and falls back to Patching.csv in
 * the configuration directory.
 */
using System;
using System.Linq;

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
    class MenuItemConverterOutlineAttribute
    {
        private const string Command = "IMPort";
        private const string Help = "Import a CSV at provided File Path.";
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
                Console.WriteLine("Importing from default file path");
                path = SystemFilePaths.ConfigFileDir + (@"\" + "Patching.csv");
            }

            new PatchRoutingImporter().CopyBuilder(path);
        }
    }
}
