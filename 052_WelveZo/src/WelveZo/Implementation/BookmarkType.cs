/*
 * Packs a protocol version into one 32-bit word and unpacks it again, with the major number in the
 * high 16 bits and the minor number in the low 16 bits. BuildMemory writes the word, and the
 * ClonePane overloads rebuild a Version either from a word or from the first element that Take(1)
 * returns for a word enumerator.
 */
using System;
using System.Runtime;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class BookmarkType
    {
        #region Version members

        public static
            uint
        BuildMemory(this PRIRORA.WelveZo.Version protocolVersion)
        {
             // For example, major 2 and minor 5 give 0x00020005, which GetMajor and GetMinor split
             // back into 2 and 5.
             return ((unchecked((uint)protocolVersion.Major) << 16) | (uint)protocolVersion.Minor);
        }
        public static
            PRIRORA.WelveZo.Version
        ClonePane(uint word)
        {
            return new PRIRORA.WelveZo.Version
            (
                GetMajor(word),
                GetMinor(word)
            );
        }

        public static PRIRORA.WelveZo.Version ClonePane(System.Collections.Generic.IEnumerator<uint> wordEnumerator)
        {
            return ClonePane(wordEnumerator.Take(1)[0]);
        }

        private static ushort GetMajor(uint word)
        {
            return unchecked((ushort)(word >> 16));
        }

        private static ushort GetMinor(uint word)
        {
            return unchecked((ushort)(word & 0xffffU));
        }
        #endregion
    }
}
