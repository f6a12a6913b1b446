using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Provides commands relating to Configured BlacklightPortMode Operations on Blacklight Ports.
    /// </summary>
    internal class MethodProvider
    {
        /// <summary>
        /// Port drivers are looked up by position on each command, so the enumeration's order
        /// defines what each index refers to.
        /// </summary>
        private readonly IEnumerable<ServerStack> portDrivers;

        /// <summary>
        /// Constructor for MethodProvider.
        /// </summary>
        /// <param name="parentCmdLevel">Parent under which to add command nodes and commands.</param>
        /// <param name="portDrivers">The port drivers that can be targeted by index.</param>
        public MethodProvider(CmdLevel parentCmdLevel, IEnumerable<ServerStack> portDrivers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.portDrivers = portDrivers;

            // The help text is built once, when the command is registered, so it lists the modes
            // that were valid at that moment.
            var portModes = BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes();

            Argument[] portModeSetArgs =
            {
                new MandatoryArgument("index",  "BlacklightPortController index in collection of all available BlacklightPortControllers."),

                new MandatoryArgument("mode",
                    $"Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: {portModes}.")
            };

            parentCmdLevel.AddCmd(new Cmd("Set",
                "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.",
                HandleSetMode, portModeSetArgs));
        }

        /// <summary>
        /// Method that handles parameter process and targeting for Configured BlacklightPortMode.
        /// </summary>
        /// <param name="userArgs">Argument and option list processed from issued command.</param>
        private void HandleSetMode(UserArgumentValues userArgs)
        {
            try
            {
                // Any failure, such as a failed cast or argument parsing, is printed with its
                // message. It is not rethrown to the command interpreter.
                BuildAssistant(userArgs);
            }
            catch (Exception ex)
            {
                Console.WriteLine(
                    "Encountered an error setting Configured BlacklightPortMode: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Handles parameter process and targeting for Configured BlacklightPortMode.
        /// </summary>
        /// <param name="userArgs">Argument and option list processed from issued command.</param>
        public void BuildAssistant(UserArgumentValues userArgs)
        {
            userArgs.GetInt32ValueForArgument("index", out var index);
            userArgs.GetEnumValueForArgument("mode", out BlacklightPortMode mode);

            var blacklightControllers = GetPortDriver(index);
            // A missing port has already been reported by GetPortDriver, so the mode is not
            // checked and nothing more is printed.
            if (blacklightControllers == null) return;

            // The valid set is read again on every command rather than reusing the list shown in
            // the help text, so a mode that has stopped being valid is rejected.
            if (!BlacklightPortModeHelper.ValidConfiguredBlacklightPortModes().Contains(mode))
            {
                Console.WriteLine($"BlacklightPortMode: {mode} is not currently valid.");
                return;
            }

            // Only QueueResolver drivers are updated. Any other ServerStack passes the checks but
            // changes nothing and prints no message.
            if (blacklightControllers is QueueResolver controller)
            {
                ((PrimaryBlacklightPortDriver)controller.IncreaseServerAndFindStore).ConfiguredBlacklightPortMode.BlacklightPortMode = mode;
                Console.WriteLine($"Updating BlacklightPortController at index {index} to BlacklightPortMode.{mode}");
            }
        }

        /// <summary>
        /// Extracted logic for getting targeted BlacklightPortController.
        /// </summary>
        /// <param name="index">Index of BlacklightPortController.</param>
        /// <returns>BlacklightPortController at supplied index</returns>
        private ServerStack GetPortDriver(int index)
        {
            ServerStack target;
            try
            {
                // ElementAt throws ArgumentOutOfRangeException for a negative index or one at or
                // past the count. With three drivers, only 0 to 2 resolve.
                target = portDrivers.ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Null tells BuildAssistant to stop. Any other exception from the enumeration is
                // caught by HandleSetMode instead.
                target = null;
                Console.WriteLine($"BlacklightPortController at index {index} does not exist.");
            }

            return target;
        }
    }
}
