/*
 * Packs four-bit red, green and blue levels into the 16-bit word laid out below, and maps colour
 * enums to fixed palettes of these words. Rgb recomputes its packed word in the constructor and in
 * every channel setter, so GetBitValue only returns a stored value. The extension methods index
 * three static palettes (full tile, dim tile and backlight) by the enum's numeric value, so the
 * order of each array is the mapping.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

// RGB Encoding
//  - bits 15=1, 14=1, 13=1, 12=1, 11..8 = Blue, 7..4 = Green, 3..0 = Red.
namespace PRIRORA.DeviceManagement.IO.Leds
{
    public class Rgb
    {
        /// <summary>
        /// The four fixed high bits with every channel at zero; UpdateBitValue ORs the channels
        /// into it, so Rgb(0, 0, 0) packs to exactly this value.
        /// </summary>
        public const UInt16 Off = 0xf000;

        byte red;
        byte green;
        byte blue;
        UInt16 bitValue;

        public Rgb(byte red, byte green, byte blue)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;

            UpdateBitValue();
        }

        public byte Red
        {
            set
            {
                red = value;
                UpdateBitValue();
            }
            get
            {
                return red;
            }
        }

        public byte Green
        {
            set
            {
                green = value;
                UpdateBitValue();
            }
            get
            {
                return green;
            }
        }

        public byte Blue
        {
            set
            {
                blue = value;
                UpdateBitValue();
            }
            get
            {
                return blue;
            }
        }

        private void UpdateBitValue()
        {
            // Only the low four bits of each channel survive the mask, so a channel value of 16 or
            // more wraps: red 17 packs as 1. For Amber, Rgb(15, 14, 0), blue 0 gives 0, green 14
            // shifted by 4 gives 0xE0 and red gives 0xF, so the word is 0xF0EF.
            bitValue = (UInt16) (Off | ( (blue & 0xf) << 8) | ((green & 0xf) << 4) | (red & 0xf));
        }

        public UInt16 GetBitValue()
        {
            return bitValue;
        }
    }

    public static class RgbLedColours
    {
        /// <summary>
        /// Position i holds the colour whose LedColourType numeric value is i, so inserting or
        /// reordering entries changes which colour every value maps to.
        /// </summary>
        static readonly Rgb[] tileColours =
        {
            new Rgb(0, 0, 0), // Off
            new Rgb(15, 15, 15), // White
            new Rgb(15, 0, 0), // Red
            new Rgb(0, 15, 0), // Green
            new Rgb(0, 0, 15), // Blue
            new Rgb(0, 15, 15),  // Cyan
            new Rgb(15, 0, 15), // Magenta
            new Rgb(15, 14, 0),  // Amber
            new Rgb(15, 3, 0),  // Yellow
            new Rgb(3, 0, 15),  // Purple
            new Rgb(4, 15, 1),  // Lime
            new Rgb(15, 2, 4),  // Coral
            new Rgb(2, 3, 15),   // Azure
            new Rgb(0, 0, 0), // Black
        };

        /// <summary>
        /// Same order and length as tileColours with lower channel levels, so a colour's dim form
        /// and its full form share an index.
        /// </summary>
        static readonly Rgb[] tileDimColours =
        {
            new Rgb(0, 0, 0), // Off
            new Rgb(5, 5, 5), // White
            new Rgb(5, 0, 0), // Red
            new Rgb(0, 5, 0), // Green
            new Rgb(0, 0, 5), // Blue
            new Rgb(0, 5, 5),  // Cyan
            new Rgb(5, 0, 5), // Magenta
            new Rgb(5, 5, 0), // Amber
            new Rgb(5, 1, 0), // Yellow
            new Rgb(1, 0, 5), // Purple
            new Rgb(1, 5, 0), // Lime
            new Rgb(5, 1, 1), // Coral
            new Rgb(1, 1, 5), // Azure
            new Rgb(0, 0, 0), // Black
        };

        static readonly Rgb[] backlightColours =
        {
            new Rgb(0, 0, 0), // led backlight off
            new Rgb(1, 1, 1), // Backlight White
            new Rgb(1, 0, 0), // Backlight Red
            new Rgb(0, 1, 0), // Backlight Green
            new Rgb(0, 0, 1), // Backlight Blue
            new Rgb(0, 1, 1),  // Backlight Cyan
            new Rgb(1, 0, 1), // Backlight Magenta
            new Rgb(1, 1, 0), // Backlight Amber
        };

        /// <summary>
        /// The cast means the enum's numeric value picks the entry directly; a value with no entry
        /// makes the array access throw IndexOutOfRangeException.
        /// </summary>
        public static Rgb ToTileRgb(this LedColourType colour)
        {
            return tileColours[(byte)colour];
        }

        public static Rgb ToTileDimRgb(this LedColourType colour)
        {
            return tileDimColours[(byte)colour];
        }

        public static Rgb ToTileRgb(this BacklightColour backlightColour)
        {
            return backlightColours[(int)backlightColour];
        }

        [Conditional("DEBUG")]
        static void DebugCheck()
        {
        }
    }
}
