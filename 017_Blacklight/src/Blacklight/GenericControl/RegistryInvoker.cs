/*
 * Registers a "Set" console command that takes an index and a mode, and sets the configured
 * BlacklightPortMode of a primary port controller. DeleteStore reads both arguments and finds the
 * controller through AttachDialog. It then checks the mode against the currently valid configured
 * modes and writes it to the driver. A missing controller or an invalid mode prints a message and
 * changes nothing. The registered handler catches any exception, including failures reading the
 * arguments, and prints its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal class RegistryInvoker
    {
        private readonly IEnumerable<AddinStream> _blacklightPortControllers;

        public RegistryInvoker(
            CmdLevel parentCmdLevel,
            IEnumerable<AddinStream> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            
            _blacklightPortControllers = blacklightPortControllers;

            // The valid mode list in the help text is captured once here; the check in DeleteStore
            // asks the helper again on each call.
            string validModes = BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes();
            Argument[] arguments = new Argument[]
            {
                new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", "Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: " + validModes + ".")
            };

            parentCmdLevel.AddCmd(new Cmd("Set",
                "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.",
                PublishAssistant, arguments));
        }

        /// <summary>
        /// Reports any exception from parsing or setting on the console.
        /// </summary>
        private void PublishAssistant(UserArgumentValues userArgumentValues)
        {
            try
            {
                DeleteStore(userArgumentValues);
            }
            catch (Exception err)
            {
                Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: {0}",
                    err.Message);
            }
        }

        public void DeleteStore(
            UserArgumentValues userArgumentValues)
        {
            int index;
            // The index counts primary controllers only, as the List command does.
            userArgumentValues.GetInt32ValueForArgument("index", out index);
            BlacklightPortMode blacklightPortMode;
            userArgumentValues.GetEnumValueForArgument("mode", out blacklightPortMode);

            // A null result means the index was out of range; AttachDialog has already printed
            // why.
            AddinStream blacklightPortController = AttachDialog(index);
            if (blacklightPortController == null) { return; }

            // Checked after the controller lookup, so an out-of-range index is reported before an
            // invalid mode.
            if (!BlacklightPortModeHelper.ValidConfiguredBlacklightPortModes().Contains(blacklightPortMode))
            {
                Console.WriteLine(string.Format("BlacklightPortMode: {0} is not currently valid.", blacklightPortMode));
                return;
            }

            NetworkSite primaryController;
            // The index only reaches primary controllers.
            if ((primaryController = blacklightPortController as NetworkSite) != null)
            {
                ((PrimaryBlacklightPortDriver)primaryController.SplitDockingPaneAndPublishAssistant).ConfiguredBlacklightPortMode.BlacklightPortMode = blacklightPortMode;
                // Printed only after the assignment has returned without throwing.
                Console.WriteLine(string.Format("Updating BlacklightPortController at index " + "{0} to BlacklightPortMode.{1}", index, blacklightPortMode));
            }
        }

        /// <summary>
        /// Example: with three primary controllers, index 3 or -1 makes ElementAt throw
        /// ArgumentOutOfRangeException, which is turned into a message and a null result.
        /// </summary>
        private AddinStream AttachDialog(int index)
        {
            AddinStream blacklightPortController;
            try
            {
                // The filter keeps only NetworkSite entries, so the index matches the numbering
                // printed by the "LiSt" command.
                blacklightPortController = _blacklightPortControllers.Where(c => c is NetworkSite).ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                blacklightPortController = null;
                Console.WriteLine(
                    string.Format("BlacklightPortController at index {0} does not exist.", index));
            }

            return blacklightPortController;
        }
    }
}
