/*
 * Adds a LiSt command that prints the configured BlacklightPortMode of every primary port
 * controller, one line per controller. ExecuteListCmd wraps List so any exception is printed
 * instead of thrown. List walks the EditorDesigner entries of the controller sequence and numbers
 * them from zero. It hands the collected modes to DisplayBlacklightPortModes, which does the
 * printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blacklight.GenericControl;
using PRIRORA.Blacklight;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.Cli.Method
{
    internal class FunctionTree
    {
        private readonly IEnumerable<MemoryOptions> _controllers;

        public FunctionTree(CmdLevel parentCmdLevel, IEnumerable<MemoryOptions> controllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            _controllers = controllers;

            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured BlacklightPortMode for all blacklight ports.", ExecuteListCmd));
        }

        private void ExecuteListCmd(UserArgumentValues argumentValues)
        {
            try
            {
                List(argumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode: {0}", e.Message);
            }
        }

        public void List(UserArgumentValues argumentValues)
        {
            int index = 0;
            Dictionary<int, BlacklightPortMode> blacklightPortModes = new Dictionary<int, BlacklightPortMode>();
            // Only EditorDesigner entries are numbered, so the printed indices are the ones the
            // matching Set command accepts. A sequence with no EditorDesigner entries prints
            // nothing.
            foreach (var controller in _controllers.Where(x => x is EditorDesigner))
            {
                // The cast holds because each EditorDesigner wraps a PrimaryBlacklightPortDriver.
                BlacklightPortMode blacklightPortMode = ((PrimaryBlacklightPortDriver)controller.MatrixController).ConfiguredBlacklightPortMode.BlacklightPortMode;
                blacklightPortModes.Add(index++, blacklightPortMode);
            }

            DisplayBlacklightPortModes(blacklightPortModes);
        }

        public void DisplayBlacklightPortModes(Dictionary<int, BlacklightPortMode> blacklightPortModes)
        {
            // The keys are the consecutive indices from zero assigned in List, one per primary
            // controller.
            foreach (int blacklightPortModeKey in blacklightPortModes.Keys)
            {
                BlacklightPortMode blacklightPortMode = blacklightPortModes[blacklightPortModeKey];
                Console.WriteLine(string.Format("BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}", blacklightPortModeKey, blacklightPortMode));
            }
        }
    }
}
