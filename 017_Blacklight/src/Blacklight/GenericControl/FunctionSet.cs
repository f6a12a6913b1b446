/*
 * Registers a "LiSt" console command that prints the PhysicalPortMode of each primary port
 * controller. Entries are numbered by their position among the NetworkSite controllers.
 * DeleteStore collects each driver's current physical mode, and AttachDialog writes one console
 * line per port. The registered handler catches any exception and prints its message.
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
    internal class FunctionSet
    {
        private readonly IEnumerable<AddinStream> _blacklightPortControllers;

        public FunctionSet(
            CmdLevel parentCmdLevel,
            IEnumerable<AddinStream> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            
            // The same sequence is enumerated afresh on every run of the command, so each run
            // lists the controllers present at that time.
            _blacklightPortControllers = blacklightPortControllers;

            parentCmdLevel.AddCmd(new Cmd("LiSt",
                "List the Configured PhysicalPortMode for all blacklight ports.",
                PublishAssistant));
        }

        /// <summary>
        /// Wraps the listing so that an exception becomes a console message.
        /// </summary>
        private void PublishAssistant(UserArgumentValues userArgumentValues)
        {
            try
            {
                DeleteStore(userArgumentValues);
            }
            catch (Exception err)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured PhysicalPortMode: {0}",
                    err.Message);
            }
        }

        public void DeleteStore(
            UserArgumentValues userArgumentValues)
        {
            // The index advances only for NetworkSite controllers, which gives the numbering the
            // "Set" command expects.
            int index = 0;
            var portModes = new Dictionary<int, PhysicalPortMode>();

            foreach (
                NetworkSite blacklightPortController
                    in _blacklightPortControllers.OfType<NetworkSite>())
            {
                // Reads the physical mode through the primary driver; NetworkSite only accepts a
                // PrimaryBlacklightPortDriver, so the cast holds.
                PhysicalPortMode physicalPortMode =
                    ((PrimaryBlacklightPortDriver)blacklightPortController.SplitDockingPaneAndPublishAssistant).PhysicalPortMode.PhysicalPortMode;
                // Sequential keys mean that no Add can fail on a duplicate.
                portModes.Add(index++ ,physicalPortMode);
            }

            AttachDialog(portModes);
        }

        /// <summary>
        /// Writes one line per dictionary entry; an empty dictionary prints nothing.
        /// </summary>
        public void AttachDialog(Dictionary<int, PhysicalPortMode> portModes)
        {
            foreach (int index in portModes.Keys)
            {
                PhysicalPortMode physicalPortMode = portModes[index];
                Console.WriteLine(string.Format("BlacklightPortController at index {0} has Configured PhysicalPortMode: {1}", index, physicalPortMode));
            }
        }
    }
}
