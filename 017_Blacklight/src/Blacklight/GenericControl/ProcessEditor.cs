/*
 * Registers a "LiSt" command on the given command level that prints the configured
 * BlacklightPortMode of every DeviceService card. AddCommand is the registered callback and wraps
 * CheckComponent. CheckComponent reads each card's mode through its driver into an index-to-mode
 * dictionary, then hands that to CleanAspect to print one line per entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.GenericControl {
    class ProcessEditor {
        /// <summary>
        /// Stored as given and re-enumerated on every run of the command.
        /// </summary>
        private readonly IEnumerable<ContextSet> cards;

        ///<param name="parentCmdLevel"> command-level for configuration clients.</param>
        ///<param name="cards">collection of Cards to support command interface methods for.</param>
        public ProcessEditor(CmdLevel parentCmdLevel, IEnumerable<ContextSet> cards) {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.cards = cards;
            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured BlacklightPortMode "
                                                  + "for all blacklight ports.", AddCommand));
        }

        /// <summary>
        /// Command callback: any exception from CheckComponent is caught and printed with its
        /// message, so it does not propagate out of the command.
        /// </summary>
        private void AddCommand(UserArgumentValues userArgumentValues) {
            try {
                CheckComponent(userArgumentValues);
            } catch (Exception e) {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' " +
                                  $"configured BlacklightPortMode: {e.Message}");
            }
        }

        /// <summary>
        /// List the configured BlacklightPortMode of available BlacklightPortControllers.
        /// </summary>
        /// <param name="userArgumentValues">Unused</param>
        public void CheckComponent(UserArgumentValues userArgumentValues) {
            // Counts only DeviceService cards: for cards [other, A, B], with A and B DeviceService
            // cards, A is listed as index 0 and B as index 1.
            var cardIndex = 0;
            var cardIndexToModeMap = new Dictionary<int, BlacklightPortMode>();

            foreach (var ipConfigurableCard in cards.Where(card => card is DeviceService)) {
                // A driver that is not a PrimaryBlacklightPortDriver makes this cast throw, and
                // because printing happens only after the loop, nothing is listed.
                var configuredBlacklightPortMode = ((PrimaryBlacklightPortDriver)ipConfigurableCard.DisconnectServerAndAddCommand)
                    .ConfiguredBlacklightPortMode
                    .BlacklightPortMode;
                // The post-increment gives every entry a new key, so Add never meets a duplicate.
                cardIndexToModeMap.Add(cardIndex++, configuredBlacklightPortMode);
            }
            CleanAspect(cardIndexToModeMap);
        }

        /// <summary>
        /// List the configured BlacklightPortMode of available BlacklightPortControllers.
        /// </summary>
        /// <param name="indexToConfiguredBlacklightPortMode">
        /// a mapping of BlacklightPortController => configured BlacklightPortMode.</param>
        public void CleanAspect(Dictionary<int, BlacklightPortMode> indexToConfiguredBlacklightPortMode) {
            foreach (var configIndex in indexToConfiguredBlacklightPortMode.Keys) {
                var configuredBlacklightPortMode = indexToConfiguredBlacklightPortMode[configIndex];
                Console.WriteLine($"BlacklightPortController at index {configIndex} has " +
                                  $"Configured BlacklightPortMode: {configuredBlacklightPortMode}");
            }
        }
    }
}
