namespace PRIRORA.Blacklight.GenericControl
{
    using System;

    using PRIRORA.CmdInterp;
    using UtilsLib;

    /// <summary>
    ///     Command for listing all entries of enum BlacklightPortMode.
    /// </summary>
    internal class ListBlacklightPortModesCommand
    {
        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="ListBlacklightPortModesCommand"/>
        ///     class.
        /// </summary>
        /// <param name="parentCmdLevel">
        ///     reference to cmd level
        /// </param>
        public ListBlacklightPortModesCommand(CmdLevel parentCmdLevel)
        {
            // This command is static and needs no port state; it only prints the list of valid
            // modes.
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiStModes",
                    "List all entries of enum BlacklightPortMode.",
                    ListBlacklightPortModes
                    /*no args*/));
        }

        #endregion construction

        #region cmd handlers

        /// <summary>
        /// Any exception is printed to the console so a failing debug command cannot escape the
        /// command interpreter.
        /// </summary>
        private static void ListBlacklightPortModes(UserArgumentValues userArgumentValues)
        {
            try
            {
                ListModes(userArgumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine(
                    "Encountered an error listing all entries of enum BlacklightPortMode: {0}",
                    e.Message);
            }
        }

        /// <summary>
        /// list configured blacklight port modes
        /// </summary>
        /// <param name="userArgumentValues">user arguments</param>
        public static void ListModes(
            UserArgumentValues userArgumentValues)
        {
            DisplayModes();
        }

        /// <summary>
        /// This prints the valid configured modes from the helper, not every enum name.
        /// </summary>
        public static void DisplayModes()
        {
            Console.WriteLine(
                "BlacklightPortMode enum entries: " +
                BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes());
        }

        #endregion cmd handlers
    }
}
