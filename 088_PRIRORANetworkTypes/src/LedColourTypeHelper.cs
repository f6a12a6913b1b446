/*
 * Converts LedColourType values through two fixed lookup tables that have the same fifteen keys.
 * One table gives a BacklightColour and falls back to Off for a value it lacks. The other gives a
 * 16-bit RGB565 value through the dictionary indexer, so a value it lacks throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;

namespace PRIRORA.NetworkTypes
{
    public static class LedColourTypeHelper
    {
        /// <summary>
        /// TryGetValue keeps an unlisted enum value, for example one cast from an integer, from
        /// throwing; such a value gets Off.
        /// </summary>
        public static BacklightColour GetBacklightColourFromLedColourType(this LedColourType colour)
        {
            if (s_ledColourToBacklightColour.TryGetValue(colour, out BacklightColour backlightColour))
            {
                return backlightColour;
            }

            return BacklightColour.Off;
        }

        /// <summary>
        /// Uses the indexer and has no fallback, so a colour missing from s_rgb565Colours throws
        /// KeyNotFoundException instead of returning a default.
        /// </summary>
        public static ushort ToRgb565(this LedColourType ledColour)
        {
            return s_rgb565Colours[ledColour];
        }

        /// <summary>
        /// NotSet and Black share the value 0. A colour added to LedColourType needs an entry here,
        /// or ToRgb565 throws for it.
        /// </summary>
        private static readonly Dictionary<LedColourType, ushort> s_rgb565Colours = new Dictionary<LedColourType, ushort>
        {
            { LedColourType.NotSet, 0x0000 },
            { LedColourType.White, 0xffff },
            { LedColourType.Red, 0xF800 },
            { LedColourType.Green, 0x7E0 },
            { LedColourType.Blue, 0x1F },
            { LedColourType.Cyan, 0x6FFF },
            { LedColourType.Magenta, 0xF39E },
            { LedColourType.Yellow, 0xF7C2 },
            { LedColourType.Orange, 0xF4EA },
            { LedColourType.Purple, 0xAB3E },
            { LedColourType.LightGreen, 0x9FD9 },
            { LedColourType.Pink, 0xFC58 },
            { LedColourType.LightBlue, 0x9CFF },
            { LedColourType.Lamp, 0xFE90 },
            { LedColourType.Black, 0x0000 },
        };

        /// <summary>
        /// Several LED colours share one backlight colour, and NotSet and Black both map to Off;
        /// the mapping cannot be reversed.
        /// </summary>
        private static readonly Dictionary<LedColourType, BacklightColour> s_ledColourToBacklightColour = new Dictionary<LedColourType, BacklightColour>
        {
            { LedColourType.NotSet, BacklightColour.Off },
            { LedColourType.White, BacklightColour.White },
            { LedColourType.Red, BacklightColour.Red },
            { LedColourType.Green, BacklightColour.Green },
            { LedColourType.Blue, BacklightColour.Blue },
            { LedColourType.Cyan, BacklightColour.LightBlue },
            { LedColourType.Magenta, BacklightColour.Pink },
            { LedColourType.Yellow, BacklightColour.Yellow },
            { LedColourType.Orange, BacklightColour.Orange },
            { LedColourType.Purple, BacklightColour.LightGreen },
            { LedColourType.LightGreen, BacklightColour.LightGreen },
            { LedColourType.Pink, BacklightColour.Pink },
            { LedColourType.LightBlue, BacklightColour.LightBlue },
            { LedColourType.Lamp, BacklightColour.Lamp },
            { LedColourType.Black, BacklightColour.Off },
        };
    }
}
