/*
 * Packs a version into one word, with the major number in the high 16 bits and the minor number in
 * the low 16 bits, and unpacks it the same way.
 */
using System;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class VersionHelpers
    {
        /// <summary>
        /// Converts version for serialization.
        /// </summary>
        public static uint ToSerialized(this PRIRORA.WelveZo.Version version)
        {
            // For example, major 2 and minor 5 give the word 0x00020005.
            return ((uint) version.Major << 16) | (uint) version.Minor;
        }

        /// <summary>
        /// Reads version from serialized version.
        /// </summary>
        public static PRIRORA.WelveZo.Version FromSerialized(uint serialized)
        {
            return new PRIRORA.WelveZo.Version(GetMajor(serialized), GetMinor(serialized));
        }

        private static ushort GetMajor(uint serialized)
        {
            return (ushort) (serialized >> 16);
        }

        private static ushort GetMinor(uint serialized)
        {
            return (ushort) (serialized & 0xFFFF);
        }
    }
}
