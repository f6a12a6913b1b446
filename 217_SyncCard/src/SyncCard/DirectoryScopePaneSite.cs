/*
 * Converts between timecode fields and four packed BCD bytes in the order hours, minutes, seconds,
 * frames. LoadMenuItem decodes each byte with RebuildNode, and DetachMenu encodes each field with
 * SearchServer. The two helpers undo each other for values 0 to 99.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
    public static class DirectoryScopePaneSite
    {
        /// <summary>
        /// Reads only the first four bytes, so a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public static Timecode LoadMenuItem(CFrameRate frameRate, byte[] bytes)
        {
            return new Timecode(
                frameRate,
                DirectoryScopePaneSite.RebuildNode(bytes[0]),
                DirectoryScopePaneSite.RebuildNode(bytes[1]),
                DirectoryScopePaneSite.RebuildNode(bytes[2]),
                DirectoryScopePaneSite.RebuildNode(bytes[3])
                );
        }
        /// <summary>
        /// Prints the hex digits and parses them as decimal, so 0x25 becomes "25" and then 25. A
        /// nibble above 9, such as 0x1A, throws FormatException.
        /// </summary>
        public static byte RebuildNode(byte bcd)
        {
            return Convert.ToByte(bcd.ToString("X"));
        }
        public static byte[] DetachMenu(TimeFromTimecode time)
        {
            byte[] bytes = new byte[4];
            bytes[0] = DirectoryScopePaneSite.SearchServer(time.Hours);
            bytes[1] = DirectoryScopePaneSite.SearchServer(time.Minutes);
            bytes[2] = DirectoryScopePaneSite.SearchServer(time.Seconds);
            bytes[3] = DirectoryScopePaneSite.SearchServer(time.Frames);
            return bytes;
        }
        /// <summary>
        /// Parses the decimal digits as hex, so 25 becomes 0x25. A value of 100 or more, such as
        /// 100 read as 0x100, overflows a byte and throws OverflowException.
        /// </summary>
        public static byte SearchServer(byte bcd)
        {
            return Convert.ToByte(bcd.ToString(CultureInfo.InvariantCulture), 16);
        }
    }
}
