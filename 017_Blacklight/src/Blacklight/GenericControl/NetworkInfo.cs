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
    /// Registers a "LiSt" command that prints the PhysicalPortMode of each DeviceService card.
    /// </summary>
    class NetworkInfo {
        private readonly IEnumerable<ContextSet> cards;

        ///<param name="parentCmdLevel"> command-level for configuration clients.</param>
        ///<param name="cards">collection of Cards to support command interface methods for.</param>
        public NetworkInfo(CmdLevel parentCmdLevel, IEnumerable<ContextSet> cards) {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.cards = cards;
            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured PhysicalPortMode " + 
                                                  "for all blacklight ports.", AddCommand));
        }

        /// <summary>
        /// Error safely lists configuration of blacklight drivers' configured PhysicalPortMode.
        /// </summary>
        /// <param name="userArgumentValues">Unused</param>
        private void AddCommand(UserArgumentValues userArgumentValues) {
            try {
                CheckComponent(userArgumentValues);
            } catch (Exception e) {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' " +
                                  $"configured PhysicalPortMode: {e.Message}");
            }
        }

        /// <summary>
        /// List the configured PhysicalPortMode of available BlacklightPortControllers.
        /// </summary>
        /// <param name="userArgumentValues">Unused</param>
        public void CheckComponent(UserArgumentValues userArgumentValues) {
            // The index counts only DeviceService cards. With a non-DeviceService card at position
            // 0, the first listed card shows index 0, while "Set" calls it index 1.
            var cardIndex = 0;
            var cardIndexToModeMap = new Dictionary<int, PhysicalPortMode>();

            // A driver that is not a PrimaryBlacklightPortDriver throws here. The wrapper catches
            // it, and nothing is printed for any card.
            foreach (var ipConfigurableCard in cards.Where(card => card is DeviceService)) {
                var configuredPhysicalPortMode = ((PrimaryBlacklightPortDriver)ipConfigurableCard.DisconnectServerAndAddCommand)
                    .PhysicalPortMode
                    .PhysicalPortMode;
                // The counter only increases, so each key is unique.
                cardIndexToModeMap.Add(cardIndex++, configuredPhysicalPortMode);
            }
            CleanAspect(cardIndexToModeMap);
        }

        /// <summary>
        /// List the configured PhysicalPortMode of available BlacklightPortControllers.
        /// </summary>
        /// <param name="indexToConfiguredPhysicalPortMode">
        /// a mapping of BlacklightPortController => configured PhysicalPortMode.</param>
        public void CleanAspect(Dictionary<int, PhysicalPortMode> indexToConfiguredPhysicalPortMode) {
            // Prints one line per entry. An empty map prints nothing.
            foreach (var configIndex in indexToConfiguredPhysicalPortMode.Keys) {
                var configuredPhysicalPortMode = indexToConfiguredPhysicalPortMode[configIndex];
                Console.WriteLine($"BlacklightPortController at index {configIndex} has " +
                                  $"Configured PhysicalPortMode: {configuredPhysicalPortMode}");
            }
        }
    }
}
