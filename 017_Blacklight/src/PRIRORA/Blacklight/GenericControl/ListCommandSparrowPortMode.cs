/*
 * Registers a LiSt console command that prints the configured BlacklightPortMode of each primary
 * Blacklight port controller. ListAll numbers the BlacklightPortController entries from zero in
 * enumeration order. It collects their modes into a dictionary keyed by that number, and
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

    internal class ListCommandSparrowPortMode
    {
        private readonly IEnumerable<BlacklightPortControllerBase> _allAvailableBlacklightPortControllers;

        public ListCommandSparrowPortMode(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortControllerBase> allAvailableBlacklightPortController)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            // The sequence is enumerated again on each command run.
            _allAvailableBlacklightPortControllers = allAvailableBlacklightPortController;
            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured BlacklightPortMode for all blacklight ports.", CmdArgsDelegateForList));
        }

        private void CmdArgsDelegateForList(UserArgumentValues commandLineArguments)
        {
            try
            {
                ListAll(commandLineArguments);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode: {0}", ex.Message);
            }
        }

        public void ListAll(UserArgumentValues userArgumentValues)
        {
            int deviceIndex = 0;
            Dictionary<int, BlacklightPortMode> configuredModes = new Dictionary<int, BlacklightPortMode>();
            // Secondary controllers are skipped without using up a number, so these indices match
            // the ones the Set commands accept through the same filter and ElementAt.
            foreach (BlacklightPortControllerBase blacklightPortController in _allAvailableBlacklightPortControllers.Where(x => x is BlacklightPortController))
            {
                // The cast holds because BlacklightPortController is only constructed with a
                // PrimaryBlacklightPortDriver.
                BlacklightPortMode configuredMode = ((PrimaryBlacklightPortDriver)blacklightPortController.BlacklightPortDriver).ConfiguredBlacklightPortMode.BlacklightPortMode;
                // With no primary controllers the dictionary stays empty and nothing is printed.
                configuredModes.Add(deviceIndex++, configuredMode);
            }

            PublishDictionary(configuredModes);
        }

        public void PublishDictionary(Dictionary<int, BlacklightPortMode> portModeMap)
        {
            foreach (int key in portModeMap.Keys)
            {
                BlacklightPortMode blacklightPortMode = portModeMap[key];
                Console.WriteLine(string.Format("BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}", key, blacklightPortMode));
            }
        }
    }
}
