/*
 * Registers a console set command that takes a controller index and a BlacklightPortMode name and
 * writes that mode as the configured mode of the matching primary blacklight port driver. The
 * command handler catches any exception, including one thrown by the mode setter, and prints its
 * message. OnSet first resolves the index with FindElement, which prints its own error and returns
 * null when the index is out of range. It then rejects modes outside the currently valid
 * configured set, and only then assigns the mode and prints a confirmation.
 */
namespace Blacklight.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides command line support to update <see cref="BlacklightPortMode"/> property value.
    /// </summary>
    internal class Template
    {
        private readonly IEnumerable<NodeResolver> allGenericControllers;

        /// <summary>Initializes a new instance of the <see cref="Template"/> class.</summary>
        public Template(
            CmdLevel parentCmdLevel,
            IEnumerable<NodeResolver> allGenericControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            this.allGenericControllers = allGenericControllers;
            // The valid modes are rendered once here for the help text, while OnSet checks against
            // ValidConfiguredBlacklightPortModes at the time of each call.
            var validModes =
                BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes();
            var arguments = new Argument[]
                                {
                                    new MandatoryArgument(
                                        "index",
                                        "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                                    new MandatoryArgument(
                                        "mode",
                                        "Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: " + validModes + ".")
                                };
            parentCmdLevel.AddCmd(
                new Cmd(
                    "Set",
                    "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.",
                    this.OnSetCmd,
                    arguments));
        }

        private void OnSetCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                this.OnSet(userArgumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: {0}", e.Message);
            }
        }

        public void OnSet(UserArgumentValues userArgumentValues)
        {
            userArgumentValues.GetInt32ValueForArgument("index", out int index);
            userArgumentValues.GetEnumValueForArgument("mode", out BlacklightPortMode mode);
            // The index counts primary controllers only, matching the indices printed by the
            // list command.
            var blacklightPortOutlineLoader = this.FindElement(index);
            // FindElement has already printed that the index does not exist, so nothing more is
            // written.
            if (blacklightPortOutlineLoader == null)
            {
                return;
            }

            // The index is resolved before the mode is checked, so a bad index is reported even
            // when the mode is also invalid.
            if (!BlacklightPortModeHelper.ValidConfiguredBlacklightPortModes().Contains(mode))
            {
                Console.WriteLine($"BlacklightPortMode: {mode} is not currently valid.");
                return;
            }

            // The index only reaches primary controllers.
            if (blacklightPortOutlineLoader is OutlineLoader outlineLoader)
            {
                ((PrimaryBlacklightPortDriver)outlineLoader.BlacklightPortDriver).ConfiguredBlacklightPortMode.BlacklightPortMode = mode;
                // The confirmation is printed only after the assignment has returned without
                // throwing.
                Console.WriteLine($"Updating BlacklightPortController at index {index} to BlacklightPortMode.{mode}");
            }
        }

        /// <summary>
        /// Picks the controller at the given position in the filtered sequence of OutlineLoader
        /// controllers. ElementAt throws ArgumentOutOfRangeException for a negative index or for
        /// one that is not below the count; that exception becomes a message and a null result.
        /// With three primary controllers, index 3 or -1 gives null.
        /// </summary>
        private NodeResolver FindElement(int firstIndex)
        {
            NodeResolver generic;
            try
            {
                generic = this.allGenericControllers.Where(c => c is OutlineLoader).ElementAt(firstIndex);
            }
            catch (ArgumentOutOfRangeException)
            {
                generic = null;
                Console.WriteLine($"BlacklightPortController at index {firstIndex} does not exist.");
            }

            return generic;
        }
    }
}
