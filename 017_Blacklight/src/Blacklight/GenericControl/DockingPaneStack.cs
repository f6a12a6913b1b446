/*
 * Registers a "LiSt" console command that prints the configured BlacklightPortMode of each primary
 * port controller. Only NetworkSite entries are counted, and each is numbered by its position
 * among them. That numbering is the index that the matching "Set" command expects. DeleteStore
 * gathers the modes into a dictionary and AttachDialog prints it; the registered handler wraps
 * both and prints the message of any exception.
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
    internal class DockingPaneStack
    {
        private readonly IEnumerable<AddinStream> _blacklightPortControllers;

        public DockingPaneStack(
            CmdLevel parentCmdLevel,
            IEnumerable<AddinStream> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            
            // The sequence is stored, not copied, and is enumerated again each time the command
            // runs.
            _blacklightPortControllers = blacklightPortControllers;

            parentCmdLevel.AddCmd(new Cmd("LiSt",
                "List the Configured BlacklightPortMode for all blacklight ports.",
                PublishAssistant));
        }

        /// <summary>
        /// Any failure while reading or printing modes is reported on the console instead of
        /// propagating.
        /// </summary>
        private void PublishAssistant(UserArgumentValues userArgumentValues)
        {
            try
            {
                DeleteStore(userArgumentValues);
            }
            catch (Exception err)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode: {0}",
                    err.Message);
            }
        }

        public void DeleteStore(
            UserArgumentValues userArgumentValues)
        {
            // Counts only NetworkSite entries, because non-primary controllers are filtered out
            // before the index is incremented.
            int index = 0;
            var portModes = new Dictionary<int, BlacklightPortMode>();

            foreach (
                NetworkSite blacklightPortController
                    in _blacklightPortControllers.OfType<NetworkSite>())
            {
                // The cast relies on NetworkSite drivers being PrimaryBlacklightPortDriver, which
                // its constructor requires.
                BlacklightPortMode blacklightPortMode =
                    ((PrimaryBlacklightPortDriver)blacklightPortController.SplitDockingPaneAndPublishAssistant).ConfiguredBlacklightPortMode.BlacklightPortMode;
                // Keys run 0, 1, 2 and so on without gaps, so Add never meets a duplicate key.
                portModes.Add(index++ ,blacklightPortMode);
            }

            AttachDialog(portModes);
        }

        /// <summary>
        /// Prints one line per entry of the dictionary it is given, and nothing for an empty one.
        /// </summary>
        public void AttachDialog(Dictionary<int, BlacklightPortMode> portModes)
        {
            foreach (int index in portModes.Keys)
            {
                BlacklightPortMode blacklightPortMode = portModes[index];
                Console.WriteLine(string.Format("BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}", index, blacklightPortMode));
            }
        }
    }
}
