/*
 * Adds a LiStModes command that prints the valid configured BlacklightPortMode entries as one
 * console line. The text comes from the mode helper, and the command itself has no arguments.
 */
using System;
using Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace Blacklight.Cli.Method
{
    internal class ReferenceToken
    {
        public ReferenceToken(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum BlacklightPortMode.", ExecuteListModesCmd));
        }

        private static void ExecuteListModesCmd(UserArgumentValues argumentValues)
        {
            try
            {
                // Failures are printed rather than rethrown, so the interpreter keeps running.
                ListModes(argumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error listing all entries of enum BlacklightPortMode: {0}", e.Message);
            }
        }

        /// <summary>
        /// The argument values are ignored; the method only delegates to ListValidModes.
        /// </summary>
        public static void ListModes(UserArgumentValues argumentValues)
        {
            ListValidModes();
        }

        public static void ListValidModes()
        {
            // Lists the configured-mode set, the same one the Set command for configured modes
            // checks against.
            Console.WriteLine(string.Format("BlacklightPortMode enum entries: {0}",
                                            BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes()));
        }
    }
}
