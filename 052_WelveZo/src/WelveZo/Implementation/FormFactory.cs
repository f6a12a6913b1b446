/*
 * Packs a Version into one word, with major in the high 16 bits and minor in the low 16, and
 * unpacks it the same way, so 2.5 becomes 0x00020005.
 */
using System.Collections.Generic;

using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class FormFactory
    {
        public static uint ProcessIcon(this Version version)
        {
            return ((uint)version.Major << 16) | version.Minor;
        }

        public static Version JoinDirectory(uint word)
        {
            var major = GetMajor(word);
            var minor = GetMinor(word);

            return new Version(major, minor);
        }

        /// <summary>
        /// Takes the next single word from the enumerator and decodes it with the overload above.
        /// </summary>
        public static Version JoinDirectory(IEnumerator<uint> words)
        {
            var taken = words.Take(1);
            return JoinDirectory(taken[0]);
        }

        private static ushort GetMajor(uint word)
        {
            return (ushort)(word >> 16);
        }

        private static ushort GetMinor(uint word)
        {
            return (ushort)(word & ushort.MaxValue);
        }
    }
}
