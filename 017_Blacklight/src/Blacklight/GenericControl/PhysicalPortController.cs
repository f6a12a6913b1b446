/*
 * Adds a 'LiSt' console command that prints the configured PhysicalPortMode of each primary
 * Blacklight port. Running the command calls ListConfiguredModes, which keeps only primary
 * controllers and numbers them from zero in enumeration order. It then hands the index-to-mode map
 * to DisplayModes, which prints one line per entry. Any exception is caught and reported as a
 * single console line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Class to list configured physical port modes for all Blacklight ports.
    /// </summary>
    internal class PhysicalPortController
    {
        public PhysicalPortController(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortDriverController> controllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            // The sequence is stored as passed and is enumerated again on every run of the
            // command.
            m_controllers = controllers;

            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured PhysicalPortMode for all blacklight ports.", ExecuteList));
        }

        private void ExecuteList(UserArgumentValues args)
        {
            try
            {
                ListConfiguredModes(args);
            }
            catch (Exception e)
            {
                // Only the exception message is printed; the command then returns normally.
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured PhysicalPortMode: {0}", e.Message);
            }
        }

        public void ListConfiguredModes(UserArgumentValues args)
        {
            // Indexes count primary controllers only. For example, controllers [primary,
            // secondary, primary] are listed as 0 and 1.
            var index = 0;
            var modes = new Dictionary<int, PhysicalPortMode>();

            // Find all primary Blacklight port controllers.
            var links = m_controllers.Where(instance => instance is PrimaryBlacklightPortDriverController);

            foreach (var link in links)
            {
                // The cast holds because PrimaryBlacklightPortDriverController passes a
                // PrimaryBlacklightPortDriver to its base constructor.
                var mode = ((PrimaryBlacklightPortDriver) link.BlacklightPortDriver).PhysicalPortMode.PhysicalPortMode;

                modes.Add(index++, mode);
            }

            DisplayModes(modes);
        }

        public void DisplayModes(Dictionary<int, PhysicalPortMode> modes)
        {
            foreach (var index in modes.Keys)
            {
                var mode = modes[index];
                Console.WriteLine($"BlacklightPortController at index {index} has Configured PhysicalPortMode: {mode}");
            }
        }

        private readonly IEnumerable<BlacklightPortDriverController> m_controllers;
    }
}
