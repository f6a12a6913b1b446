namespace PRIRORA.Blacklight.GenericControl
{
    using System;

    using PRIRORA.CmdInterp;
    using UtilsLib;

    /// <summary>
    ///     Commands for list all physical port modes
    /// </summary>
    internal class ListPhysicalPortModesCommand
    {
        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="ListPhysicalPortModesCommand"/>
        ///     class.
        /// </summary>
        /// <param name="parentCmdLevel">
        ///     reference to cmd level
        /// </param>
        public ListPhysicalPortModesCommand(CmdLevel parentCmdLevel)
        {
            // This is static; it prints the valid physical modes without touching any port.
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiStModes",
                    "List all entries of enum PhysicalPortMode.",
                    ListPhysicalPortModes
                    /*no args*/));
        }

        #endregion construction

        #region cmd handlers

        /// <summary>
        /// Errors are printed rather than propagated.
        /// </summary>
        private static void ListPhysicalPortModes(UserArgumentValues userArgumentValues)
        {
            try
            {
                ListModes(userArgumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine(
                    "Encountered an error listing all entries of enum PhysicalPortModes: {0}",
                    e.Message);
            }
        }

        /// <summary>
        /// list configured physical port modes
        /// </summary>
        /// <param name="userArgumentValues">user arguments</param>
        public static void ListModes(
            UserArgumentValues userArgumentValues)
        {
            DisplayModes();
        }

        /// <summary>
        /// This lists only the modes the helper reports as valid.
        /// </summary>
        public static void DisplayModes()
        {
            Console.WriteLine(
                "Valid PhysicalPortMode enum entries: " +
                BlacklightPortModeHelper.DisplayValidPhysicalPortModes());
        }

        #endregion cmd handlers
    }
}
