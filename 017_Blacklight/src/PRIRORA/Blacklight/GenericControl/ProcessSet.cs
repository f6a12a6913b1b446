/*
 * Registers one argument-free console command, LiStModes, on the given command level, which prints
 * the PhysicalPortMode list built by BlacklightPortModeHelper.DisplayValidPhysicalPortModes. The
 * handler runs RebuildServer, which calls CheckDatabase, and no state is kept between calls.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.Blacklight.GenericControl
{
    internal class ProcessSet
    {
        #region Constructor

        public ProcessSet(CmdLevel parentCmdLevel)
        {
            // The level is needed at once because the command is added to it here.
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            //no arguments
            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum PhysicalPortMode.", OnListModesCmd));
        }

        #endregion // Constructor

        #region Console Command Events

        private static void OnListModesCmd(UserArgumentValues args)
        {
            // A failure while building or printing the list is caught, and only the exception
            // message reaches the console.
            try
            {
                RebuildServer(args);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error listing all entries of enum PhysicalPortModes: {0}", exception.Message);
            }
        }

        #endregion

        #region Event Handling

        public static void RebuildServer(UserArgumentValues args)
        {
            // The user arguments are not read, since the command takes none.
            CheckDatabase();
        }

        #endregion

        #region Private Utility Methods

        public static void CheckDatabase()
        {
            Console.WriteLine("Valid PhysicalPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidPhysicalPortModes());
        }

        #endregion // Private Utility Methods
    }
}
