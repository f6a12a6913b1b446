/*
 * Registers a console "Set" command that takes a controller index and a Blacklight port mode, and
 * writes that mode into the configured mode of the chosen primary port's driver. The handler wraps
 * SetMode in a catch-all that prints the exception message. SetMode reads both arguments and
 * resolves the index through GetBlacklightPortController, which counts only primary controllers
 * just as the list command numbers them. It then rejects modes outside the valid configured set
 * before assigning and confirming on the console.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using NetworkTypes.IODevice;
    using UtilsLib;

    /// <summary>
    ///     Command for setting the configured BlacklightPortMode of a
    ///     blacklight port.
    /// </summary>
    internal class SetConfiguredBlacklightPortModeCommand
    {
        #region private fields

        /// <summary>
        ///     Collection of blacklight ports
        /// </summary>
        private readonly IEnumerable<BlacklightPortController> m_BlacklightPortControllers;

        #endregion private fields

        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="SetConfiguredBlacklightPortModeCommand"/>
        ///     class.
        /// </summary>
        /// <param name="parentCmdLevel">
        ///     reference to cmd level
        /// </param>
        /// <param name="blacklightPortControllers">
        ///     collection of configured blacklight ports
        /// </param>
        public SetConfiguredBlacklightPortModeCommand(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> blacklightPortControllers)
        {
            // As in the list command, only the command level is asserted; a null controller
            // collection fails at run time inside the handler's catch.
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            m_BlacklightPortControllers = blacklightPortControllers;

            // The valid-mode text is captured once for the help string; validity itself is checked
            // again on each run.
            var validModesString =
                BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes();

            // Both arguments are mandatory and read back by these exact names in SetMode.
            var setArgs =
                new Argument[]
                    {
                        new MandatoryArgument(
                            "index",
                            "BlacklightPortController index in collection of "
                            + "all available BlacklightPortControllers."),
                        new MandatoryArgument(
                            "mode",
                            "Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: " +
                            validModesString +
                            ".")
                    };

            parentCmdLevel.AddCmd(
                new Cmd(
                    "Set",
                    "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.",
                    ListBlacklightPortModes,
                    setArgs
                    ));
        }

        #endregion construction

        #region cmd handlers

        /// <summary>
        /// Runs SetMode and prints the message of any exception it throws, so a failed set never
        /// leaves the command handler.
        /// </summary>
        private void ListBlacklightPortModes(UserArgumentValues userArgumentValues)
        {
            try
            {
                SetMode(userArgumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine(
                    "Encountered an error setting Configured BlacklightPortMode: {0}",
                    e.Message);
            }
        }

        /// <summary>
        /// The index is a position among the primary controllers, as the list command numbers
        /// them.
        /// </summary>
        public void SetMode(
            UserArgumentValues userArgumentValues)
        {
            Int32 blacklightPortIndex;
            userArgumentValues.GetInt32ValueForArgument("index", out blacklightPortIndex);

            BlacklightPortMode blacklightPortMode;
            userArgumentValues.GetEnumValueForArgument("mode", out blacklightPortMode);

            // get controller
            var blacklightPortController = GetBlacklightPortController(blacklightPortIndex);
            // A null means the index was out of range; the lookup has already printed why, so this
            // returns quietly.
            if (blacklightPortController == null)
            {
                return;
            }

            // The index is checked first, so a call with both a bad index and a bad mode reports
            // only the index.
            if (NetworkTypes.IODevice.BlacklightPortModeHelper
                    .ValidConfiguredModes()
                    .Contains(blacklightPortMode) == false)
            {
                Console.WriteLine(
                    string.Format(
                        "BlacklightPortMode: {0} is not currently valid.",
                        blacklightPortMode));
                return;
            }

            // The lookup returns only primary controllers or null, so this cast always succeeds
            // once the null check above has passed.
            var primaryBlacklightPortController = blacklightPortController as PrimaryBlacklightPortController;
            if (primaryBlacklightPortController != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                // ReSharper disable once PossibleNullReferenceException
                ((PrimaryBlacklightPortDriver)primaryBlacklightPortController.BlacklightPortDriver)
                    .ConfiguredBlacklightPortMode.BlacklightPortMode = blacklightPortMode;
                // Printed after the assignment, so the message follows a completed write.
                Console.WriteLine(
                    string.Format(
                        "Updating BlacklightPortController at index {0} to BlacklightPortMode.{1}",
                        blacklightPortIndex,
                        blacklightPortMode));
            }
        }

        private BlacklightPortController GetBlacklightPortController(int blacklightPortIndex)
        {
            BlacklightPortController blacklightPortController;
            try
            {
                // ElementAt on the primaries: index 1 picks the second primary; a negative index
                // or one not below the primary count throws ArgumentOutOfRangeException.
                blacklightPortController =
                    m_BlacklightPortControllers
                        .Where(o => o is PrimaryBlacklightPortController)
                        .ElementAt(blacklightPortIndex);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Only an out-of-range index is turned into null here; other exceptions reach the
                // handler's catch.
                blacklightPortController = null;
                Console.WriteLine(
                    string.Format(
                        "BlacklightPortController at index {0} does not exist.",
                        blacklightPortIndex));
            }

            return blacklightPortController;
        }

        #endregion cmd handlers
    }
}
