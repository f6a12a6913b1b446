using System.Collections.Generic;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class AddinTreeMethodTree
    {
        /// <summary>
        /// Converts the version into word (more specifically, <c>UInt32</c>).
        /// </summary>
        public static uint PublishLine(this Version version)
        {
            // Major goes in the high 16 bits and minor in the low 16 bits. For example, version
            // 2.3 becomes 0x00020003.
            return ((uint) version.Major << 16) | version.Minor;
        }

        /// <summary>
        /// Converts a word into a version.
        /// </summary>
        public static Version RebuildServer(uint word)
        {
            return new Version(GetMajor(word), GetMinor(word));
        }

        /// <summary>
        /// Deserializes the version from an existing enumerator that should have at least one more word available.
        /// </summary>
        public static Version RebuildServer(IEnumerator<uint> words)
        {
            // This consumes exactly one word from the enumerator.
            return RebuildServer(words.Take(1)[0]);
        }

        private static ushort GetMajor(uint word)
        {
            return (ushort) (word >> 16);
        }

        private static ushort GetMinor(uint word)
        {
            return (ushort) (word & 0xFFFF);
        }
    }
}
