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
    /// Provides commands relating to PhysicalPortMode Operations on Blacklight Ports.
    /// </summary>
    internal class DriveLayout
    {
        /// <summary>
        /// Lookup is by position, so the order of portDrivers decides which driver each index
        /// selects.
        /// </summary>
        private readonly IEnumerable<ServerStack> portDrivers;

        /// <summary>
        /// Constructor for DriveLayout.
        /// </summary>
        /// <param name="parentCmdLevel">Parent under which to add command nodes and commands.</param>
        /// <param name="portDrivers">The port drivers that can be targeted by index.</param>
        public DriveLayout(CmdLevel parentCmdLevel, IEnumerable<ServerStack> portDrivers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.portDrivers = portDrivers;

            // The help text is fixed when the command is registered, while validation in
            // BuildAssistant uses the modes valid at call time.
            var portModes = BlacklightPortModeHelper.DisplayValidPhysicalPortModes();

            Argument[] portModeSetArgs =
            {
                new MandatoryArgument("index",  "BlacklightPortController index in collection of all available BlacklightPortControllers."),

                new MandatoryArgument("mode",
                    $"Configured PhysicalPortMode to set from one of the following valid PhysicalPortModes: {portModes}.")
            };

            parentCmdLevel.AddCmd(new Cmd("Set",
                "Set the Configured PhysicalPortMode for the BlacklightPortController at specified index.",
                HandleSetMode, portModeSetArgs));
        }

        /// <summary>
        /// Method that handles parameter process and targeting for Configured PhysicalPortMode.
        /// </summary>
        /// <param name="userArgs">Argument and option list processed from issued command.</param>
        private void HandleSetMode(UserArgumentValues userArgs)
        {
            try
            {
                // Exceptions are reported on the console by message only and do not reach the
                // command interpreter.
                BuildAssistant(userArgs);
            }
            catch (Exception ex)
            {
                Console.WriteLine(
                    "Encountered an error setting Configured PhysicalPortMode: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Handles parameter process and targeting for Configured PhysicalPortMode.
        /// </summary>
        /// <param name="userArgs">Argument and option list processed from issued command.</param>
        public void BuildAssistant(UserArgumentValues userArgs)
        {
            userArgs.GetInt32ValueForArgument("index", out var index);
            userArgs.GetEnumValueForArgument("mode", out PhysicalPortMode mode);

            var blacklightControllers = GetPortDriver(index);
            // GetPortDriver has already printed why the port is missing, so this returns without
            // checking the mode.
            if (blacklightControllers == null) return;

            // Validity is checked at call time against the current physical modes, not against the
            // list captured for the help text.
            if (!BlacklightPortModeHelper.ValidPhysicalPortModes().Contains(mode))
            {
                Console.WriteLine($"PhysicalPortMode: {mode} is not currently valid.");
                return;
            }

            // Drivers that are not QueueResolver fall through without a change and without a
            // message. The cast below assumes the store is a PrimaryBlacklightPortDriver.
            if (blacklightControllers is QueueResolver controller)
            {
                ((PrimaryBlacklightPortDriver)controller.IncreaseServerAndFindStore).PhysicalPortMode.PhysicalPortMode = mode;
                Console.WriteLine($"Updating BlacklightPortController at index {index} to PhysicalPortMode.{mode}");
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
                // A negative index or one at or past the count throws ArgumentOutOfRangeException.
                // With four drivers, only 0 to 3 resolve.
                target = portDrivers.ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                target = null;
                Console.WriteLine($"BlacklightPortController at index {index} does not exist.");
            }

            return target;
        }
    }
}
