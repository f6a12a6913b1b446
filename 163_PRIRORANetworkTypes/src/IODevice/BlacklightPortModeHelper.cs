using System;
using System.Linq;

namespace PRIRORA.NetworkTypes.IODevice {
    /// <summary>
    /// Helper utility functions for the blacklight port mode enum
    /// </summary>
    public static class BlacklightPortModeHelper {
        /// <summary>
        /// Gets the list of valid configured modes
        /// </summary>
        /// <returns>array of all the configured modes</returns>
        public static BlacklightPortMode[] ValidConfiguredModes() {
            // None is excluded here, so a configured mode must be one of these two values.
            return new[] {
                BlacklightPortMode.Concentrator,
                BlacklightPortMode.BlacklightBridge
            };
        }

        /// <summary>
        /// Gets the list of valid requested modes
        /// </summary>
        /// <returns>array of all the requested modes</returns>
        public static BlacklightPortMode[] ValidRequestedModes() {
            // Requested modes also accept None, unlike configured modes.
            return new[] {
                BlacklightPortMode.None,
                BlacklightPortMode.Concentrator,
                BlacklightPortMode.BlacklightBridge
            };
        }

        /// <summary>
        /// Gets the available port mode names
        /// </summary>
        public static string DisplayModes() {
            // Lists every enum name, including None and any member outside the valid lists.
            return string.Join(", ", Enum.GetNames(typeof(BlacklightPortMode)));
        }

        /// <summary>
        /// Gets the valid configured port mode names
        /// </summary>
        public static string DisplayValidConfiguredModes() {
            // Joining the enum values uses each value's ToString, giving its name, e.g.
            // "Concentrator, BlacklightBridge".
            return string.Join(", ", ValidConfiguredModes());
        }
    }
}
