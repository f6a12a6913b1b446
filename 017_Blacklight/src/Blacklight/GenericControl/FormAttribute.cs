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
    /// Registers a "Set" command that changes the PhysicalPortMode of one card, chosen by its
    /// position in the collection.
    /// </summary>
    class FormAttribute {
        private readonly IEnumerable<ContextSet> cards;

        ///<param name="parentCmdLevel"> command-level for configuration clients.</param>
        ///<param name="cards">collection of Cards to support command interface methods for.</param>
        public FormAttribute(CmdLevel parentCmdLevel, IEnumerable<ContextSet> cards) {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.cards = cards;
            // The mode list is read once, when the command is registered, and is shown in the
            // "mode" argument's help text.
            var validPhysicalPortModesString =
                BlacklightPortModeHelper.DisplayValidPhysicalPortModes();

            Argument[] arguments = {
                new MandatoryArgument("index", "BlacklightPortController index in collection " +
                                               "of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", "Configured PhysicalPortMode to set from one of the following valid " + 
                                              $"PhysicalPortModes: {validPhysicalPortModesString}.")
            };

            parentCmdLevel.AddCmd(new Cmd("Set", "Set the Configured PhysicalPortMode for the BlacklightPortController " +
                                                 "at specified index.", AddCommand, arguments));
        }

        private void AddCommand(UserArgumentValues userArgumentValues) {
            try {
                CheckComponent(userArgumentValues);
            } catch (Exception e) {
                Console.WriteLine("Encountered an error setting Configured PhysicalPortMode: " +
                                  $"{e.Message}");
            }
        }

        /// <summary>
        /// Set the configured PhysicalPortMode of the BlacklightPortController with associated index
        /// to a mode specified by user.
        /// </summary>
        /// <param name="userArgumentValues">
        /// collection containing two arguments:
        /// <para>
        /// • "index" specifying the configIndex of the BlacklightPortController/Card to set the 
        /// configured PhysicalPortMode value on.
        /// </para>
        /// <para>
        /// • "mode" specifying the configured PhysicalPortMode value to set.
        /// </para>
        /// </param>
        public void CheckComponent(UserArgumentValues userArgumentValues) {
            // The return values of both reads are ignored. Whatever the out values hold after a
            // failed read is used as given.
            userArgumentValues.GetInt32ValueForArgument("index", out var configIndex);
            userArgumentValues.GetEnumValueForArgument("mode", out PhysicalPortMode configuredPhysicalPortMode);

            // The index is resolved first. When it fails, the mode is not checked and the only
            // message is the missing-index one.
            var controllerWithCurrentConfigIndex = ControllerWithIndex(configIndex);
            if (controllerWithCurrentConfigIndex == null) return;

            // A value defined in the enum can still be rejected if the helper does not list it as
            // valid now.
            if (!BlacklightPortModeHelper.ValidPhysicalPortModes()
                .Contains(configuredPhysicalPortMode)) {
                Console.WriteLine($"PhysicalPortMode: {configuredPhysicalPortMode} is not currently valid.");
                return;
            }

            // A card that is not DeviceService is skipped silently. A driver that is not
            // PrimaryBlacklightPortDriver throws, and the wrapper reports it.
            if (controllerWithCurrentConfigIndex is DeviceService ipConfigurableCard) {
                ((PrimaryBlacklightPortDriver)ipConfigurableCard.DisconnectServerAndAddCommand)
                    .PhysicalPortMode
                    .PhysicalPortMode = configuredPhysicalPortMode;

                Console.WriteLine($"Updating BlacklightPortController at index {configIndex} " +
                                  $"to PhysicalPortMode.{configuredPhysicalPortMode}");
            }
        }

        /// <summary>
        /// Find the BlacklightPortController with specified index.
        /// </summary>
        /// <param name="configIndex">index of card in collection of available BlacklightPortControllers.</param>
        /// <returns>the card or null if it doesn't exist.</returns>
        private ContextSet ControllerWithIndex(int configIndex) {
            // The index counts all cards, not only DeviceService ones, so it can differ from the
            // index shown by "LiSt".
            ContextSet controllerWithCurrentConfigIndex;
            try {
                // Out-of-range input returns null after printing a message. No other exception is
                // caught here.
                controllerWithCurrentConfigIndex = cards.ElementAt(configIndex);
            } catch (ArgumentOutOfRangeException) {
                controllerWithCurrentConfigIndex = null;
                Console.WriteLine($"BlacklightPortController at index {configIndex} does not exist.");
            }
            return controllerWithCurrentConfigIndex;
        }
    }
}
