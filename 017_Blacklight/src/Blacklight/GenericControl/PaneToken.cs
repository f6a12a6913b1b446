using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.GenericControl {
    /// <summary>
    /// Registers a "Set" command that changes the configured BlacklightPortMode of one card, chosen
    /// by its position in the collection.
    /// </summary>
    class PaneToken {
        private readonly IEnumerable<ContextSet> cards;

        ///<param name="parentCmdLevel"> command-level for configuration clients.</param>
        ///<param name="cards">collection of Cards to support command interface methods for.</param>
        public PaneToken(CmdLevel parentCmdLevel, IEnumerable<ContextSet> cards) {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.cards = cards;
            // The mode list is read once, when the command is registered, so the help text does
            // not follow later changes to the valid set.
            var validConfiguredBlacklightPortModesString =
                BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes();

            Argument[] arguments = {
                new MandatoryArgument("index", "BlacklightPortController index in collection " +
                                               "of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", "Configured BlacklightPortMode to set from one of the following valid " + 
                                              $"BlacklightPortModes: {validConfiguredBlacklightPortModesString}.")
            };

            parentCmdLevel.AddCmd(new Cmd("Set", "Set the Configured BlacklightPortMode for the BlacklightPortController " +
                                                 "at specified index.", AddCommand, arguments));
        }

        private void AddCommand(UserArgumentValues userArgumentValues) {
            try {
                CheckComponent(userArgumentValues);
            } catch (Exception e) {
                Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: " +
                                  $"{e.Message}");
            }
        }

        /// <summary>
        /// Set the configured BlacklightPortMode of the BlacklightPortController with associated index
        /// to a mode specified by user.
        /// </summary>
        /// <param name="userArgumentValues">
        /// collection containing two arguments:
        /// <para>
        /// • "index" specifying the configIndex of the BlacklightPortController/Card to set the 
        /// configured BlacklightPortMode value on.
        /// </para>
        /// <para>
        /// • "mode" specifying the configured BlacklightPortMode value to set.
        /// </para>
        /// </param>
        public void CheckComponent(UserArgumentValues userArgumentValues) {
            // The return values of both reads are ignored. Whatever the out values hold after a
            // failed read is used as given.
            userArgumentValues.GetInt32ValueForArgument("index", out var configIndex);
            userArgumentValues.GetEnumValueForArgument("mode", out BlacklightPortMode configuredBlacklightPortMode);

            // The card is looked up before the mode is checked, so a bad index is reported even
            // when the mode is also invalid.
            var controllerWithCurrentConfigIndex = ControllerWithIndex(configIndex);
            if (controllerWithCurrentConfigIndex == null) return;

            // A mode that parses as an enum value may still be rejected, because only the helper's
            // current valid set is accepted.
            if (!BlacklightPortModeHelper.ValidConfiguredBlacklightPortModes().Contains(configuredBlacklightPortMode)) {
                Console.WriteLine($"BlacklightPortMode: {configuredBlacklightPortMode} is not currently valid.");
                return;
            }

            // A card that is not DeviceService is left unchanged and nothing is printed, so the
            // command appears to do nothing.
            if (controllerWithCurrentConfigIndex is DeviceService ipConfigurableCard) {
                ((PrimaryBlacklightPortDriver)ipConfigurableCard.DisconnectServerAndAddCommand)
                    .ConfiguredBlacklightPortMode
                    .BlacklightPortMode = configuredBlacklightPortMode;

                Console.WriteLine($"Updating BlacklightPortController at index {configIndex} " +
                                  $"to BlacklightPortMode.{configuredBlacklightPortMode}");
            }
        }

        /// <summary>
        /// Find the BlacklightPortController with specified index.
        /// </summary>
        /// <param name="configIndex">index of card in collection of available BlacklightPortControllers.</param>
        /// <returns>the card or null if it doesn't exist.</returns>
        private ContextSet ControllerWithIndex(int configIndex) {
            // The index counts every card. Example: with cards [A, B(DeviceService)], "LiSt" shows
            // B at 0, but "Set 0" picks A.
            ContextSet controllerWithCurrentConfigIndex;
            try {
                // A negative or too-large index makes ElementAt throw ArgumentOutOfRangeException,
                // which becomes null plus a message.
                controllerWithCurrentConfigIndex = cards.ElementAt(configIndex);
            } catch (ArgumentOutOfRangeException) {
                controllerWithCurrentConfigIndex = null;
                Console.WriteLine($"BlacklightPortController at index {configIndex} does not exist.");
            }
            return controllerWithCurrentConfigIndex;
        }
    }
}
