/*
 * Packs a Version into one word, with Major in the high 16 bits and Minor in the low 16, and
 * unpacks it the same way, so a round trip keeps both parts.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;


namespace PRIRORA.WelveZo.Implementation
{
    internal static class VersionConversion
    {
        public static UInt32 ToWord(this Version version)
        {
            unchecked
            {
                // Major 2 and Minor 5 give 0x00020005.
                return ((UInt32)version.Major << 16) | version.Minor;
            }
        }

        public static Version FromWord(UInt32 word)
        {
            return new Version(GetMajor(word), GetMinor(word));
        }

        public static Version ReadVersion(IEnumerator<UInt32> wordEnumerator)
        {
            UInt32 versionWord = wordEnumerator.Next(1)[0];
            return VersionConversion.FromWord(versionWord);
        }

        private static UInt16 GetMajor(UInt32 word)
        {
            unchecked
            {
                return (UInt16)(word >> 16);
            }
        }

        private static UInt16 GetMinor(UInt32 word)
        {
            unchecked
            {
                // The mask keeps the low 16 bits, so 0x00020005 yields Minor 5, while the shift in
                // GetMajor yields 2.
                return (UInt16)(word & 0xFFFF);
            }
        }
    }
}
