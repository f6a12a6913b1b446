/*
 * Registers a console set command that takes a controller index and a PhysicalPortMode name and
 * writes that mode to the matching primary blacklight port driver. The command handler catches any
 * exception and prints its message. OnSet resolves the index among OutlineLoader controllers only
 * and rejects modes outside the currently valid set. Only after both checks pass does it assign
 * the mode and print a confirmation.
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
    /// Provides command line support to update <see cref="PhysicalPortMode"/> property value.
    /// </summary>
    internal class PluginConverter
    {
        private readonly IEnumerable<NodeResolver> allGenericControllers;

        /// <summary>Initializes a new instance of the <see cref="PluginConverter"/> class.</summary>
        public PluginConverter(
            CmdLevel parentCmdLevel,
            IEnumerable<NodeResolver> allGenericControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            this.allGenericControllers = allGenericControllers;
            // The valid modes are rendered once here for the help text, while OnSet checks against
            // ValidPhysicalPortModes at the time of each call.
            var validModes =
                BlacklightPortModeHelper.DisplayValidPhysicalPortModes();
            var arguments = new Argument[]
                                {
                                    new MandatoryArgument(
                                        "index",
                                        "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                                    new MandatoryArgument(
                                        "mode",
                                        "Configured PhysicalPortMode to set from one of the following valid PhysicalPortModes: " + validModes + ".")
                                };
            parentCmdLevel.AddCmd(
                new Cmd(
                    "Set",
                    "Set the Configured PhysicalPortMode for the BlacklightPortController at specified index.",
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
                Console.WriteLine("Encountered an error setting Configured PhysicalPortMode: {0}", e.Message);
            }
        }

        public void OnSet(UserArgumentValues userArgumentValues)
        {
            userArgumentValues.GetInt32ValueForArgument("index", out int index);
            userArgumentValues.GetEnumValueForArgument("mode", out PhysicalPortMode mode);
            // The index counts primary controllers only, matching the list command's
            // indices.
            var blacklightPortController = this.FindElement(index);
            // FindElement has already printed why the index failed, so nothing more is written.
            if (blacklightPortController == null)
            {
                return;
            }

            // The index is resolved before the mode is checked, so a bad index is reported even
            // when the mode is also invalid.
            if (!BlacklightPortModeHelper.ValidPhysicalPortModes().Contains(mode))
            {
                Console.WriteLine($"PhysicalPortMode: {mode} is not currently valid.");
                return;
            }

            // FindElement returns only OutlineLoader instances or null, so this match succeeds for
            // every controller that reaches this point.
            if (blacklightPortController is OutlineLoader outlineLoader)
            {
                ((PrimaryBlacklightPortDriver)outlineLoader.BlacklightPortDriver).PhysicalPortMode.PhysicalPortMode =
                    mode;
                Console.WriteLine($"Updating BlacklightPortController at index {index} to PhysicalPortMode.{mode}");
            }
        }

        /// <summary>
        /// Picks the controller at the given position in the filtered sequence of OutlineLoader
        /// controllers. ElementAt throws ArgumentOutOfRangeException for a negative index or for
        /// one that is not below the count; that exception becomes a message and a null result.
        /// With two primary controllers, index 2 or -1 gives null.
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
