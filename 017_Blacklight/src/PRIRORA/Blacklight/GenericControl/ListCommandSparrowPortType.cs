/*
 * Registers a LiSt console command that prints the PhysicalPortMode of each primary Blacklight
 * port controller. ListAll numbers the BlacklightPortController entries from zero in enumeration
 * order. It collects each driver's PhysicalPortMode into a dictionary keyed by that number, and
 * PublishDictionary prints one line per entry. The command handler catches any exception and
 * prints its message.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.IODevice;
    using UtilsLib;
    using PRIRORA.CmdInterp;
    using NetworkTypes.IODevice;

    internal class ListCommandSparrowPortType
    {
        private readonly IEnumerable<BlacklightPortControllerBase> _allAvailableBlacklightPortControllers;

        public ListCommandSparrowPortType(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortControllerBase> allAvailableBlacklightPortController)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            // The sequence is enumerated again on each command run.
            _allAvailableBlacklightPortControllers = allAvailableBlacklightPortController;
            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured PhysicalPortMode for all blacklight ports.", CmdArgsDelegateForList));
        }

        private void CmdArgsDelegateForList(UserArgumentValues commandLineArguments)
        {
            try
            {
                ListAll(commandLineArguments);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured PhysicalPortMode: {0}", ex.Message);
            }
        }

        public void ListAll(UserArgumentValues commandLineArguments)
        {
            int deviceIndex = 0;
            Dictionary<int, PhysicalPortMode> configuredModes = new Dictionary<int, PhysicalPortMode>();
            // Secondary controllers are skipped without using up a number, so these indices match
            // the ones SparrowPortTypeController's Set command accepts.
            foreach (BlacklightPortControllerBase blacklightPortController in _allAvailableBlacklightPortControllers.Where(x => x is BlacklightPortController))
            {
                // The cast holds because BlacklightPortController is only constructed with a
                // PrimaryBlacklightPortDriver.
                PhysicalPortMode configuredMode = ((PrimaryBlacklightPortDriver)blacklightPortController.BlacklightPortDriver).PhysicalPortMode.PhysicalPortMode;
                // With no primary controllers the dictionary stays empty and nothing is printed.
                configuredModes.Add(deviceIndex++, configuredMode);
            }

            PublishDictionary(configuredModes);
        }

        public void PublishDictionary(Dictionary<int, PhysicalPortMode> portTypeMap)
        {
            foreach (int key in portTypeMap.Keys)
            {
                PhysicalPortMode physicalPortMode = portTypeMap[key];
                Console.WriteLine(string.Format("BlacklightPortController at index {0} has Configured PhysicalPortMode: {1}", key, physicalPortMode));
            }
        }
    }
}
