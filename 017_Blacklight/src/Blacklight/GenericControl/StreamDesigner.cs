/*
 * Registers a console list command that prints the configured BlacklightPortMode of every primary
 * blacklight port controller. The command handler catches any exception and prints its message.
 * OnList filters the shared controller sequence to OutlineLoader instances, numbers them from 0 in
 * enumeration order and passes the index-to-mode map to the printing overload. The set command for
 * BlacklightPortMode uses the same filter, so these indices are the ones it accepts.
 */
namespace Blacklight.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.Blacklight;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides console support to list <see cref="BlacklightPortMode"/> values.
    /// </summary>
    internal class StreamDesigner
    {
        /// <summary>
        /// Stored as supplied and enumerated afresh on each list command rather than once at
        /// construction.
        /// </summary>
        private readonly IEnumerable<NodeResolver> allGenericControllers;

        /// <summary>Initializes a new instance of the <see cref="StreamDesigner"/> class.</summary>
        public StreamDesigner(
            CmdLevel parentCmdLevel,
            IEnumerable<NodeResolver> allGenericControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            this.allGenericControllers = allGenericControllers;
            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiSt",
                    "List the Configured BlacklightPortMode for all blacklight ports.",
                    this.OnListCmd));
        }

        /// <summary>Handles the list command.</summary>
        private void OnListCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                this.OnList(userArgumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode: {0}", e.Message);
            }
        }

        /// <summary>Collects the configured BlacklightPortMode of each primary blacklight port controller.</summary>
        public void OnList(UserArgumentValues userArgumentValues)
        {
            var count = 0;
            var blacklightPortModeDictionary = new Dictionary<int, BlacklightPortMode>();
            // FunctionStream and other non-OutlineLoader controllers are skipped without using up
            // an index; for [FunctionStream, OutlineLoader, OutlineLoader] the printed indices are
            // 0 and 1.
            var managedBlacklightPortControllers = this.allGenericControllers.Where(x => x is OutlineLoader);
            foreach (var managedBlacklightPortController in managedBlacklightPortControllers)
            {
                // The cast holds because an OutlineLoader can only be constructed with a
                // PrimaryBlacklightPortDriver.
                var configuredBlacklightPortMode =
                    ((PrimaryBlacklightPortDriver)managedBlacklightPortController.BlacklightPortDriver)
                    .ConfiguredBlacklightPortMode.BlacklightPortMode;
                blacklightPortModeDictionary.Add(count++, configuredBlacklightPortMode);
            }

            this.OnList(blacklightPortModeDictionary);
        }

        /// <summary>
        /// Writes each controller index with its configured BlacklightPortMode to the console.
        /// </summary>
        public void OnList(Dictionary<int, BlacklightPortMode> blacklightPortModeDictionary)
        {
            // When there are no primary controllers the map is empty and nothing is printed.
            foreach (var key in blacklightPortModeDictionary.Keys)
            {
                var value = blacklightPortModeDictionary[key];
                Console.WriteLine(
                    $"BlacklightPortController at index {key} has Configured BlacklightPortMode: {value}");
            }
        }
    }
}
