/*
 * Registers a console list command that prints the configured PhysicalPortMode of every primary
 * blacklight port controller. The command handler catches any exception and prints its message.
 * OnList filters the shared controller sequence to OutlineLoader instances, numbers them from 0 in
 * enumeration order and passes the index-to-mode map to the printing overload. The set command
 * uses the same filtering and numbering, so the printed indices are the ones it accepts.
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
    /// Provides console support to list <see cref="PhysicalPortMode"/> values.
    /// </summary>
    internal class FileService
    {
        /// <summary>
        /// Stored as supplied and enumerated afresh on each list command rather than once at
        /// construction.
        /// </summary>
        private readonly IEnumerable<NodeResolver> allGenericControllers;

        /// <summary>Initializes a new instance of the <see cref="FileService"/> class.</summary>
        public FileService(
            CmdLevel parentCmdLevel,
            IEnumerable<NodeResolver> allGenericControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            this.allGenericControllers = allGenericControllers;
            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiSt",
                    "List the Configured PhysicalPortMode for all blacklight ports.",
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
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured PhysicalPortMode: {0}", e.Message);
            }
        }

        /// <summary>Collects the configured PhysicalPortMode of each primary blacklight port controller.</summary>
        public void OnList(UserArgumentValues userArgumentValues)
        {
            var count = 0;
            var physicalPortModeDictionary = new Dictionary<int, PhysicalPortMode>();
            // Only OutlineLoader controllers count; FunctionStream and other NodeResolver types
            // are skipped without using up an index. For example, [OutlineLoader, FunctionStream,
            // OutlineLoader] gives indices 0 and 1.
            var managedBlacklightPortControllers = this.allGenericControllers.Where(x => x is OutlineLoader);
            foreach (var managedBlacklightPortController in managedBlacklightPortControllers)
            {
                // The cast holds because an OutlineLoader can only be constructed with a
                // PrimaryBlacklightPortDriver.
                var configuredBlacklightPortMode =
                    ((PrimaryBlacklightPortDriver)managedBlacklightPortController.BlacklightPortDriver)
                    .PhysicalPortMode.PhysicalPortMode;
                physicalPortModeDictionary.Add(count++, configuredBlacklightPortMode);
            }

            this.OnList(physicalPortModeDictionary);
        }

        /// <summary>
        /// Writes each controller index with its configured PhysicalPortMode to the console.
        /// </summary>
        public void OnList(Dictionary<int, PhysicalPortMode> physicalPortModeDictionary)
        {
            // When there are no primary controllers the map is empty and nothing is printed.
            foreach (var key in physicalPortModeDictionary.Keys)
            {
                var value = physicalPortModeDictionary[key];
                Console.WriteLine(
                    $"BlacklightPortController at index {key} has Configured PhysicalPortMode: {value}");
            }
        }
    }
}
