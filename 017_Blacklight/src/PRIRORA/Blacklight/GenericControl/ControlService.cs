/*
 * Registers one argument-free console command, LiStModes, on the given command level, which prints
 * the BlacklightPortMode list built by
 * BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes. The handler runs
 * RebuildServer, which calls CheckDatabase, and no state is kept between calls.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.Blacklight.GenericControl
{
    internal class ControlService
    {
        #region Constructor

        public ControlService(CmdLevel parentCmdLevel)
        {
            // The level is needed at once because the command is added to it here and nowhere
            // else.
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            //no arguments
            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum BlacklightPortMode.", OnListModesCmd));
        }

        #endregion // Constructor

        #region Console Command Events

        private static void OnListModesCmd(UserArgumentValues args)
        {
            // Any exception raised while building or printing the list is caught, and only its
            // message is written to the console.
            try
            {
                RebuildServer(args);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error listing all entries of enum BlacklightPortMode: {0}", exception.Message);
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
            Console.WriteLine("BlacklightPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes());
        }

        #endregion // Private Utility Methods
    }
}
