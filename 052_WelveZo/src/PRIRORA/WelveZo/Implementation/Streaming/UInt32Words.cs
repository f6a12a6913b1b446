using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Includes some utility methods for working with a single <see cref="uint"/> word.
    /// </summary>
    internal static class UInt32Words
    {
        /// <summary>
        /// The size of this type when encoded, in words.
        /// </summary>
        public const ushort EncodedSize = 1;

        /// <summary>
        /// A single word passes through unchanged.
        /// </summary>
        public static IEnumerable<UInt32> Encode(UInt32 subject)
        {
            yield return subject;
        }

        public static UInt32 Decode(IEnumerator<UInt32> words)
        {
            // Takes exactly one word from the enumerator and returns it.
            return words.Next(EncodedSize)[0];
        }
    }
}
