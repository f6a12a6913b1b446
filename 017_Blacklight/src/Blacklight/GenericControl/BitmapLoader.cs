/*
 * Registers a "LiStModes" console command on the given command level that prints the valid
 * PhysicalPortMode entries. The registered handler calls PublishAssistant, which ignores its
 * arguments and calls DeleteStore to write the text from BlacklightPortModeHelper. The handler
 * catches any exception and prints its message instead of letting it propagate.
 */
using System;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal class BitmapLoader
    {
        public BitmapLoader(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            parentCmdLevel.AddCmd(new Cmd(
                "LiStModes",
                "List all entries of enum PhysicalPortMode.",
                HideEmulator));
        }

        /// <summary>
        /// The handler passed to the command; any exception from the listing is reported on the
        /// console and goes no further.
        /// </summary>
        private static void HideEmulator(
            UserArgumentValues userArgumentValues)
        {
            try
            {
                PublishAssistant(userArgumentValues);
            }
            catch (Exception err)
            {
                Console.WriteLine(
                    "Encountered an error listing all entries of enum PhysicalPortModes: {0}",
                    err.Message);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedParameter.Global
        public static void PublishAssistant(
            UserArgumentValues userArgumentValues)
        {
           DeleteStore();
        }

        public static void DeleteStore()
        {
               // The list text comes entirely from
               // BlacklightPortModeHelper.DisplayValidPhysicalPortModes.
               Console.WriteLine("Valid PhysicalPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidPhysicalPortModes());
        }
    }
}
