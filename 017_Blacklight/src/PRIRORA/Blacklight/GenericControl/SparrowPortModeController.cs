/*
 * Registers a Set console command that changes the configured BlacklightPortMode of one primary
 * Blacklight port controller chosen by index. ChangeConfiguredModeForCommand reads the index and
 * mode arguments and looks the controller up among the BlacklightPortController entries. It
 * rejects modes missing from the helper's valid list, then writes the mode to the driver's
 * ConfiguredBlacklightPortMode. Each rejection is printed on the console and leaves the port
 * unchanged.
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

    internal class SparrowPortModeController
    {
        private readonly IEnumerable<BlacklightPortControllerBase> _allAvailableBlacklightPortControllers;

        public SparrowPortModeController(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortControllerBase> allAvailableBlacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            _allAvailableBlacklightPortControllers = allAvailableBlacklightPortControllers;
            // The valid modes are read once here for the argument help text. The check in
            // ChangeConfiguredModeForCommand asks the helper again on each run.
            string modes = BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes();
            Argument[] blacklightPortModeSetCmdArgs = { new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers.")
                                                      , new MandatoryArgument("mode", "Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: " + modes + ".") };
            parentCmdLevel.AddCmd(new Cmd("Set", "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.", CmdArgsDelegateForSet, blacklightPortModeSetCmdArgs));
        }

        private void CmdArgsDelegateForSet(UserArgumentValues commandLineArguments)
        {
            try
            {
                ChangeConfiguredModeForCommand(commandLineArguments);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: {0}", ex.Message);
            }
        }

        public void ChangeConfiguredModeForCommand(UserArgumentValues commandLineArguments)
        {
            commandLineArguments.GetInt32ValueForArgument("index", out int index);
            commandLineArguments.GetEnumValueForArgument("mode", out BlacklightPortMode blacklightPortMode);
            // Index counts primary controllers only, as the list command does.
            BlacklightPortControllerBase blacklightPortController = GetBlacklightPortControllerAtIndex(index);
            // A missing controller has already been reported by the lookup, so the command just
            // stops.
            if (blacklightPortController == null)
            {
                return;
            }

            // Checked after the lookup, so a bad index is reported even when the mode is also
            // invalid.
            if (!BlacklightPortModeHelper.ValidConfiguredBlacklightPortModes().Contains(blacklightPortMode))
            {
                Console.WriteLine(string.Format("BlacklightPortMode: {0} is not currently valid.", blacklightPortMode));
                return;
            }

            // The lookup only returns BlacklightPortController instances, so this test passes for
            // any non-null result. The cast to PrimaryBlacklightPortDriver holds because that
            // class is only built with a primary driver.
            if (blacklightPortController is BlacklightPortController primaryBlacklightPortController)
            {
                ((PrimaryBlacklightPortDriver)primaryBlacklightPortController.BlacklightPortDriver).ConfiguredBlacklightPortMode.BlacklightPortMode = blacklightPortMode;
                Console.WriteLine(string.Format("Updating BlacklightPortController at index {0} to BlacklightPortMode.{1}", index, blacklightPortMode));
            }
        }

        private BlacklightPortControllerBase GetBlacklightPortControllerAtIndex(int index)
        {
            BlacklightPortControllerBase blacklightPortController;
            try
            {
                // ElementAt throws ArgumentOutOfRangeException for a negative index or one at or
                // past the count. For example, with three primary controllers, index 3 gives null
                // and a message.
                blacklightPortController = _allAvailableBlacklightPortControllers.Where(c => c is BlacklightPortController).ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                blacklightPortController = null;
                Console.WriteLine(string.Format("BlacklightPortController at index {0} does not exist.", index));
            }
            return blacklightPortController;
        }
    }
}
