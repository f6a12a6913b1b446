/*
 * Splits an OwnerId's 64-bit value into a high word and a low word, written high first, and
 * reassembles an OwnerId from two words in that order. urlList gives the width of 2.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    static class NetworkProvider
    {
        public const UInt16 urlList = 2;

        public static IEnumerable<uint> TestStream(OwnerId ownerId)
        {
            yield return HighWord(ownerId);
            yield return LowWord(ownerId);
        }

        static UInt32 HighWord(OwnerId ownerId)
        {
            // For a value of 0x0000000500000007, the high word is 5, and the truncating cast in
            // LowWord gives 7.
            return (uint)(ownerId.Value >> 32);
        }

        static UInt32 LowWord(OwnerId ownerId)
        {
            return (uint)(ownerId.Value);
        }

        public static OwnerId UnregisterEditor(IEnumerator<uint> enumerator)
        {
            var words = enumerator.ConnectWindow(2);
            return InsertPane(words[0], words[1]);
        }

        public static OwnerId InsertPane(UInt32 high, UInt32 low)
        {
            // An all-zero pair maps to OwnerId.None instead of an id built from the value 0.
            if (high == 0 && low == 0)
            {
                return OwnerId.None;
            }

            return new OwnerId(((UInt64)high << 32) | low);
        }
    }
}
