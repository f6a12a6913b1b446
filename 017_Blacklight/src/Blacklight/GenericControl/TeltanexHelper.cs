/*
 * Registers a "Set" console command with index and mode arguments that sets the PhysicalPortMode
 * of a primary port controller. DeleteStore reads both arguments and looks up the controller among
 * the NetworkSite entries. It then checks the mode against BlacklightPortModeHelper's valid
 * physical modes and assigns it to the driver. A missing controller or an invalid mode prints a
 * message and returns. The handler turns any exception into a console message.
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
    internal class TeltanexHelper
    {
        private readonly IEnumerable<AddinStream> _blacklightPortControllers;

        public TeltanexHelper(
            CmdLevel parentCmdLevel,
            IEnumerable<AddinStream> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            
            _blacklightPortControllers = blacklightPortControllers;

            // This text is fixed at registration; the validity check at run time asks the helper
            // again on each call.
            string validModes = BlacklightPortModeHelper.DisplayValidPhysicalPortModes();
            Argument[] arguments = new Argument[]
            {
                new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", "Configured PhysicalPortMode to set from one of the following valid PhysicalPortModes: " + validModes + ".")
            };

            parentCmdLevel.AddCmd(new Cmd("Set",
                "Set the Configured PhysicalPortMode for the BlacklightPortController at specified index.",
                PublishAssistant, arguments));
        }

        /// <summary>
        /// Keeps failures of argument reading or assignment from leaving the command.
        /// </summary>
        private void PublishAssistant(UserArgumentValues userArgumentValues)
        {
            try
            {
                DeleteStore(userArgumentValues);
            }
            catch (Exception err)
            {
                Console.WriteLine("Encountered an error setting Configured PhysicalPortMode: {0}",
                    err.Message);
            }
        }

        public void DeleteStore(
            UserArgumentValues userArgumentValues)
        {
            int index;
            // The index counts primary controllers only, as the List command does.
            userArgumentValues.GetInt32ValueForArgument("index", out index);
            PhysicalPortMode physicalPortMode;
            userArgumentValues.GetEnumValueForArgument("mode", out physicalPortMode);

            // Returns null for an index outside the primary controllers, after printing a message.
            AddinStream blacklightPortController = AttachDialog(index);
            if (blacklightPortController == null) { return; }

            // Runs after the lookup, so a bad index is reported first and the mode is not checked.
            if (!BlacklightPortModeHelper.ValidPhysicalPortModes().Contains(physicalPortMode))
            {
                Console.WriteLine(string.Format("PhysicalPortMode: {0} is not currently valid.", physicalPortMode));
                return;
            }

            NetworkSite primaryController;
            // Setting applies only to primary controllers, the only ones the index reaches.
            if ((primaryController = blacklightPortController as NetworkSite) != null)
            {
                ((PrimaryBlacklightPortDriver)primaryController.SplitDockingPaneAndPublishAssistant).PhysicalPortMode.PhysicalPortMode = physicalPortMode;
                // Confirms the change only once the assignment has succeeded.
                Console.WriteLine(string.Format("Updating BlacklightPortController at index " + "{0} to PhysicalPortMode.{1}", index, physicalPortMode));
            }
        }

        /// <summary>
        /// ElementAt throws ArgumentOutOfRangeException for a negative index or one past the end.
        /// Example: with two primary controllers, index 2 gives null and a message.
        /// </summary>
        private AddinStream AttachDialog(int index)
        {
            AddinStream blacklightPortController;
            try
            {
                // Counting only NetworkSite entries makes the index agree with the physical mode
                // "LiSt" listing.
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
