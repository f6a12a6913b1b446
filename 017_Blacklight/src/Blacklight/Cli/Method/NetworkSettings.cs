/*
 * Adds a LiSt command that prints the physical port mode of every primary port controller.
 * ExecuteListCmd wraps List and prints any exception's message instead of rethrowing it. List
 * numbers the EditorDesigner entries of the controller sequence from zero and reads each driver's
 * PhysicalPortMode. It passes the index-to-mode map to DisplayPhysicalPortModes, which writes one
 * console line per entry.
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
    internal class NetworkSettings
    {
        private readonly IEnumerable<MemoryOptions> _controllers;

        public NetworkSettings(CmdLevel parentCmdLevel, IEnumerable<MemoryOptions> controllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            _controllers = controllers;

            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured PhysicalPortMode for all blacklight ports.", ExecuteListCmd));
        }

        private void ExecuteListCmd(UserArgumentValues argumentValues)
        {
            try
            {
                List(argumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured PhysicalPortMode: {0}", e.Message);
            }
        }

        public void List(UserArgumentValues argumentValues)
        {
            int index = 0;
            Dictionary<int, PhysicalPortMode> physicalPortModes = new Dictionary<int, PhysicalPortMode>();
            // Counting only EditorDesigner entries keeps these indices aligned with the index
            // argument of the physical-mode Set command. An empty result prints nothing.
            foreach (var controller in _controllers.Where(x => x is EditorDesigner))
            {
                // Safe to cast because EditorDesigner only ever holds a
                // PrimaryBlacklightPortDriver.
                PhysicalPortMode physicalPortMode = ((PrimaryBlacklightPortDriver)controller.MatrixController).PhysicalPortMode.PhysicalPortMode;
                physicalPortModes.Add(index++, physicalPortMode);
            }

            DisplayPhysicalPortModes(physicalPortModes);
        }

        public void DisplayPhysicalPortModes(Dictionary<int, PhysicalPortMode> physicalPortModes)
        {
            // Each key is a position assigned in List, running from 0 up to one less than the
            // number of primary controllers.
            foreach (int physicalPortModeKey in physicalPortModes.Keys)
            {
                PhysicalPortMode physicalPortMode = physicalPortModes[physicalPortModeKey];
                Console.WriteLine(string.Format("BlacklightPortController at index {0} has Configured PhysicalPortMode: {1}", physicalPortModeKey, physicalPortMode));
            }
        }
    }
}
