/*
 * Registers a 'LiStModes' console command that prints the valid PhysicalPortMode values, as
 * formatted by BlacklightPortModeHelper. A run goes from ExecuteListModes to ListModes to
 * DisplayModes. Any exception is reported as a console line with its message.
 */
using System;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Class to list all entries of the PhysicalPortMode enum.
    /// </summary>
    internal class PhysicalPortModeListCommands
    {
        public PhysicalPortModeListCommands(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum PhysicalPortMode.", ExecuteListModes));
        }

        private static void ExecuteListModes(UserArgumentValues args)
        {
            try
            {
                ListModes(args);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error listing all entries of enum PhysicalPortModes: {0}", e.Message );
            }
        }

        public static void ListModes(UserArgumentValues args)
        {
            // The arguments are not read; the output is the same on every run.
            DisplayModes();
        }

        public static void DisplayModes()
        {
            Console.WriteLine("Valid PhysicalPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidPhysicalPortModes() );
        }
    }
}
