/*
 * Backlight colours stored in a byte; Off is 0 and Black is 14, so they are two distinct values.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BacklightColour : byte
    {
        Off = 0,
        White,
        Red,
        Green,
        Blue,
        Cyan,
        Magenta,
        Yellow,
        Orange,
        Purple,
        LightGreen,
        Pink,
        LightBlue,
        Lamp,
        Black
    }
}
