/*
 * Packs a Version into one 32-bit word, with the major number in the high 16 bits and the minor
 * number in the low 16 bits, and unpacks it the same way.
 */
using System;
using System.Collections.Generic;

using PRIRORA.UtilsLib;


namespace PRIRORA.WelveZo.Implementation
{
    using PRIRORA.WelveZo;

    internal static class VersionSerialization
    {
        public static uint ToUInt32(this Version version)
        {
            // Version 2.1 becomes 0x00020001, and ToVersion turns that value back into 2.1.
            return (UInt32) version.Major << 16 | version.Minor;
        }

        public static Version ToVersion(uint value)
        {
            return new Version(GetMajor(value), GetMinor(value));
        }

        public static Version ToVersion(IEnumerator<uint> values)
        {
            return ToVersion(values.ConnectWindow(1)[0]);
        }

        static UInt16 GetMajor(uint value)
        {
            return (UInt16) (value >> 16);
        }

        static UInt16 GetMinor(uint value)
        {
            return (UInt16) (value & 0xFFFF);
        }
    }
}
