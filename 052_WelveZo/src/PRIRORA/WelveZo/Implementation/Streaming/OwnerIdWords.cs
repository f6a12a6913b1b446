/*
 * Splits a 64-bit owner ID into two 32-bit words, high word first, and joins two such words back
 * into an ID. Decode passes the first two words it gets from the enumerator to FromWords, which
 * maps the all-zero pair to OwnerId.None.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Includes some utility methods for working with an <see cref="OwnerId"/>.
    /// </summary>
    internal static class OwnerIdWords
    {
        /// <summary>
        /// The size of this type when encoded, in words.
        /// </summary>
        public const ushort EncodedSize = 2;

        public static IEnumerable<UInt32> Encode(OwnerId subject)
        {
            // Hi
            yield return GetHi(subject);
            // Lo
            yield return GetLo(subject);
        }

        private static UInt32 GetHi(OwnerId subject)
        {
            return (UInt32)(subject.Value >> 32);
        }

        private static UInt32 GetLo(OwnerId subject)
        {
            return (UInt32)subject.Value;
        }

        public static OwnerId Decode(IEnumerator<UInt32> words)
        {
            var inputs = words.Take(EncodedSize);
            return FromWords(inputs[0], inputs[1]);
        }

        public static OwnerId FromWords(UInt32 hi, UInt32 lo)
        {
            if (hi == 0 && lo == 0)
            {
                return OwnerId.None;
            }
            // For example, hi 0x1 and lo 0x2 give 0x0000000100000002; lo is unsigned, so it widens
            // with zero bits before the OR.
            return new OwnerId(((UInt64)hi << 32) | lo);
        }
    }
}
