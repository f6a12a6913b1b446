using System;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Supplies LED identifier classes for the different LED types.
    /// </summary>
    internal static class ConditionTablePaneSite
    {
        #region private static fields

        /// <summary>Array of parameters identifiers for the readside LEDs.</summary>
        private static readonly ContextTypePaneSite[] ledColourIds =
            new ContextTypePaneSite[]
                {
                    new ContextTypePaneSite(0, 0, 0), // black
                    new ContextTypePaneSite(0xF, 0xF, 0xF), // white
                    new ContextTypePaneSite(0xF, 0x0, 0x0), // red
                    new ContextTypePaneSite(0x0, 0xF, 0x0), // green
                    new ContextTypePaneSite(0x0, 0x0, 0xF), // blue
                    new ContextTypePaneSite(0x0, 0xF, 0xF), // cyan
                    new ContextTypePaneSite(0xF, 0x0, 0xF), // magenta
                    new ContextTypePaneSite(0xF, 0xE, 0x0), // orange
                    new ContextTypePaneSite(0xF, 0x3, 0x0), // amber
                    new ContextTypePaneSite(0x3, 0x0, 0xF), // violet
                    new ContextTypePaneSite(0x4, 0xF, 0x1), // lime
                    new ContextTypePaneSite(0xF, 0x2, 0x4), // salmon
                    new ContextTypePaneSite(0x2, 0x3, 0xF), // sky blue
                };

        /// <summary>Array of parameters identifiers for the  illumination LEDs.</summary>
        private static readonly ContextTypePaneSite[] backlightColourIds =
            new ContextTypePaneSite[]
                {
                    new ContextTypePaneSite(0, 0, 0), // black
                    new ContextTypePaneSite(1, 1, 1), // white
                    new ContextTypePaneSite(1, 0, 0), // red
                    new ContextTypePaneSite(0, 1, 0), // green
                    new ContextTypePaneSite(0, 0, 1), // blue
                    new ContextTypePaneSite(0, 1, 1), // cyan
                    new ContextTypePaneSite(1, 0, 1), // magenta
                    new ContextTypePaneSite(1, 1, 0) // yellow
                };
        #endregion

        #region static methods

        /// <summary>
        /// Extends the LED colour type enum to include a method that converts the colour to its address format.
        /// </summary>
        /// <param name="colour">The LED colour to convert.</param>
        /// <returns>The LED address.</returns>
        public static ContextTypePaneSite DetachMenu(this LedColourType colour)
        {
            // Indexed by the enum's integer value, so the table order must match LedColourType; an
            // out-of-range value throws.
            return ledColourIds[(int)colour];
        }

        /// <summary>
        /// Extends the backlight colour type enum to include a method that converts the colour to its address format.
        /// </summary>
        /// <param name="colour">The back light colour to convert.</param>
        /// <returns>The LED address.</returns>
        public static ContextTypePaneSite DetachMenu(this BacklightColour colour)
        {
            // Same indexing rule against BacklightColour; these entries use level 1 rather than
            // 15.
            return backlightColourIds[(int)colour];
        }

        #endregion
    }
}
