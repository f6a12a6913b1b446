/*
 * Packs a version into one word, major in the high sixteen bits and minor in the low sixteen, and
 * unpacks it the same way, so 2.5 becomes 0x00020005.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class VersionSerializer
    {
        public static uint ToWord(this Version version)
        {
            return (uint)((int)version.Major << 16 | (int)version.Minor);
        }

        public static Version FromWord(uint word)
        {
            return new Version(GetMajor(word), GetMinor(word));
        }

        public static Version ReadVersion(IEnumerator<uint> words)
        {
            return VersionSerializer.FromWord(words.Take(1)[0]);
        }

        /// <summary>
        /// Every word splits into a valid pair, so 0xFFFFFFFF decodes to major 65535 and minor
        /// 65535.
        /// </summary>
        private static ushort GetMajor(uint word)
        {
            return (ushort)(word >> 16);
        }

        private static ushort GetMinor(uint word)
        {
            return (ushort)(word & 0xffff);
        }
    }
}
