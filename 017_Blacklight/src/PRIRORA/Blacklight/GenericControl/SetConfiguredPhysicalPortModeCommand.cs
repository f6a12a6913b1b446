/*
 * Registers a console "Set" command that takes a controller index and a physical port mode, and
 * stores the mode in the chosen primary port driver's PhysicalPortMode. The registered handler
 * guards SetMode with a catch-all that prints the exception message. SetMode reads the two
 * arguments and finds the controller through GetBlacklightPortController, which counts only
 * primary controllers in the same order as the list command. It checks the mode against
 * ValidPhysicalPortModes and only then assigns it and prints a confirmation.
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
    ///     Command for setting the configured PhysicalPortMode of a
    ///     blacklight port.
    /// </summary>
    internal class SetConfiguredPhysicalPortModeCommand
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
        ///     <see cref="SetConfiguredPhysicalPortModeCommand"/>
        ///     class.
        /// </summary>
        /// <param name="parentCmdLevel">
        ///     reference to cmd level
        /// </param>
        /// <param name="blacklightPortControllers">
        ///     collection of configured blacklight ports
        /// </param>
        public SetConfiguredPhysicalPortModeCommand(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> blacklightPortControllers)
        {
            // The controller collection is stored unchecked; a null one throws from Where at run
            // time and is reported by the handler's catch.
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            m_BlacklightPortControllers = blacklightPortControllers;

            // Fixed into the help text at construction; each run checks validity against
            // ValidPhysicalPortModes again.
            var validModesString =
                BlacklightPortModeHelper.DisplayValidPhysicalPortModes();

            // Names here must match the names SetMode reads back.
            var setArgs =
                new Argument[]
                    {
                        new MandatoryArgument(
                            "index",
                            "BlacklightPortController index in collection of "
                            + "all available BlacklightPortControllers."),
                        new MandatoryArgument(
                            "mode",
                            "Configured PhysicalPortMode to set from one of the following valid PhysicalPortModes: " +
                            validModesString +
                            ".")
                    };

            parentCmdLevel.AddCmd(
                new Cmd(
                    "Set",
                    "Set the Configured PhysicalPortMode for the BlacklightPortController at specified index.",
                    ListBlacklightPortModes,
                    setArgs
                    ));
        }

        #endregion construction

        #region cmd handlers

        /// <summary>
        /// Any exception raised by SetMode ends as a console message instead of propagating.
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
                    "Encountered an error setting Configured PhysicalPortMode: {0}",
                    e.Message);
            }
        }

        /// <summary>
        /// The index counts primary controllers only, as the list command numbers them.
        /// </summary>
        public void SetMode(
            UserArgumentValues userArgumentValues)
        {
            Int32 blacklightPortIndex;
            userArgumentValues.GetInt32ValueForArgument("index", out blacklightPortIndex);

            PhysicalPortMode blacklightPortMode;
            userArgumentValues.GetEnumValueForArgument("mode", out blacklightPortMode);

            // get controller
            var blacklightPortController = GetBlacklightPortController(blacklightPortIndex);
            // Null signals an index outside the primaries; the message was printed during lookup.
            if (blacklightPortController == null)
            {
                return;
            }

            // Runs after the index lookup: with index 9 on a system of two primaries, only the
            // missing-index message appears, even if the mode is also invalid.
            if (BlacklightPortModeHelper
                    .ValidPhysicalPortModes()
                    .Contains(blacklightPortMode) == false)
            {
                Console.WriteLine(
                    string.Format(
                        "PhysicalPortMode: {0} is not currently valid.",
                        blacklightPortMode));
                return;
            }

            // Non-null results of the lookup are always primary controllers, so this branch is
            // always taken here.
            var primaryBlacklightPortController = blacklightPortController as PrimaryBlacklightPortController;
            if (primaryBlacklightPortController != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                // ReSharper disable once PossibleNullReferenceException
                ((PrimaryBlacklightPortDriver)primaryBlacklightPortController.BlacklightPortDriver)
                    .PhysicalPortMode.PhysicalPortMode = blacklightPortMode;
                // Confirms after the driver's mode has been written.
                Console.WriteLine(
                    string.Format(
                        "Updating BlacklightPortController at index {0} to PhysicalPortMode.{1}",
                        blacklightPortIndex,
                        blacklightPortMode));
            }
        }

        private BlacklightPortController GetBlacklightPortController(int blacklightPortIndex)
        {
            BlacklightPortController blacklightPortController;
            try
            {
                // Filters to primaries and picks by position: index 0 is the first primary; a
                // negative index or one at or past the primary count makes ElementAt throw
                // ArgumentOutOfRangeException.
                blacklightPortController =
                    m_BlacklightPortControllers
                        .Where(o => o is PrimaryBlacklightPortController)
                        .ElementAt(blacklightPortIndex);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Only that exception becomes null; anything else propagates to the handler.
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
