/*
 * Adds a console Set command that changes the configured Blacklight port mode of one primary-port
 * controller. It picks the controller by its position among SymbolStream instances. It then checks
 * that the mode is currently valid and writes the mode into the driver's configured-mode function.
 * Any exception is printed instead of being thrown, and this indexing matches the List command's
 * numbering.
 */
using PRIRORA.Blacklight;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight.GenericControl
{
    class DeploymentTable
    {
        readonly IEnumerable<ControlManager> controllers;

        /// <summary>
        /// The controller sequence is stored, not copied. It is filtered again on each Set, so
        /// later changes to the underlying collection are seen.
        /// </summary>
        public DeploymentTable(CmdLevel cmdLevel, IEnumerable<ControlManager> controllers)
        {
            this.controllers = controllers;

            // The valid modes are captured once for the help text. SetMode checks validity again
            // at call time.
            var validModes = BlacklightPortModeHelper.DisplayValidConfiguredModes();
            var args = new Argument[]
            {
                new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", string.Format("Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: {0}.", validModes))
            };

            cmdLevel.AddCmd(new Cmd("Set", "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.", SetModeCommand, args));
        }

        void SetModeCommand(UserArgumentValues args)
        {
            // Any exception from SetMode is reduced to a console message, so a bad call cannot end
            // the command loop.
            try
            {
                SetMode(args);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: {0}", e.Message);
            }
        }

        /// <summary>
        /// The index is the position among primary controllers only, as the list command
        /// numbers them.
        /// </summary>
        public void SetMode(UserArgumentValues args)
        {
            var index = 0;
            // The parse results are ignored. An unreadable index stays 0 and an unreadable mode
            // stays Wideband.
            args.GetInt32ValueForArgument("index", out index);

            var mode = BlacklightPortMode.Wideband;
            args.GetEnumValueForArgument("mode", ref mode);

            // A null result means the index was out of range. GetController has already printed
            // why.
            var controlManager = GetController(index);

            if (controlManager == null)
            {
                return;
            }

            // A mode that is not in the currently valid set is rejected after the controller
            // lookup, so an out-of-range index is reported first.
            if (!BlacklightPortModeHelper.ValidConfiguredModes().Contains(mode))
            {
                Console.WriteLine(string.Format("BlacklightPortMode: {0} is not currently valid.", mode));
                return;
            }

            // GetController returns only SymbolStream instances, so this cast succeeds whenever a
            // controller was found.
            var driver = controlManager as SymbolStream;

            if (driver != null)
            {
                ((PrimaryBlacklightPortDriver)driver.Device).ConfiguredBlacklightPortMode.BlacklightPortMode = mode;

                Console.WriteLine(string.Format("Updating BlacklightPortController at index {0} to BlacklightPortMode.{1}", index, mode));
            }

        }

        private ControlManager GetController(int index)
        {
            ControlManager cardController;

            try
            {
                // ElementAt throws ArgumentOutOfRangeException for a negative index or one past
                // the end. For example, with three primary controllers, index 3 prints the message
                // and returns null.
                cardController = controllers.Where(c => c is SymbolStream).ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                cardController = null;
                Console.WriteLine(string.Format("BlacklightPortController at index {0} does not exist.", index));
            }
            return cardController;
        }
    }
}
