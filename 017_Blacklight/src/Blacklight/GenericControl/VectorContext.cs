/*
 * Adds a console List command that prints the configured Blacklight port mode of every
 * primary-port controller. Controllers are numbered from 0 in the order of the filtered sequence,
 * so the numbers shown are the indices the Set command accepts. Any exception while listing is
 * printed instead of being thrown.
 */
using PRIRORA.Blacklight;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight.GenericControl
{
    class VectorContext
    {
        readonly IEnumerable<ControlManager> controllers;

        public VectorContext(CmdLevel cmdLevel, IEnumerable<ControlManager> controllers)
        {
            this.controllers = controllers;
            // The command takes no arguments, and the args passed to ListModes are not read.
            cmdLevel.AddCmd(new Cmd("LiSt", "List the Configured BlacklightPortMode for all blacklight ports.", ListModesCommand));
        }

        void ListModesCommand(UserArgumentValues args)
        {
            try
            {
                ListModes(args);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode.: {0}", e.Message);
            }
        }

        public void ListModes(UserArgumentValues args)
        {
            // Index counts only primary-port controllers, as the Set command does.
            var index = 0;

            var modeReport = new Dictionary<int, BlacklightPortMode>();

            // Only SymbolStream controllers hold primary drivers, so the cast below succeeds for
            // each item.
            foreach (var driver in controllers.Where(controlDevice => controlDevice is SymbolStream))
            {
                var mode = ((PrimaryBlacklightPortDriver)driver.Device).ConfiguredBlacklightPortMode.BlacklightPortMode;
                // Post-increment gives keys 0, 1, 2 and so on. For example, two primary
                // controllers produce keys 0 and 1.
                modeReport.Add(index++, mode);
            }
            PrintModes(modeReport);
        }

        public void PrintModes(Dictionary<int, BlacklightPortMode> modeReport)
        {
            foreach (var index in modeReport.Keys)
            {
                var mode = modeReport[index];
                Console.WriteLine(string.Format("BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}", index, mode));
            }
        }
    }
}
