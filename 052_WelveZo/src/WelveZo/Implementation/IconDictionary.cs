/*
 * Converts between words and big-endian byte streams at four bytes per word. Reading builds each
 * word from the most significant byte down, and writing emits each word's bytes in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class IconDictionary
    {
        public const int previousKeywords = 4;

        /// <summary>
        /// Bytes 0x12, 0x34, 0x56, 0x78 give 0x12345678: the first byte is shifted left 24 bits and
        /// the last not at all. If fewer than four bytes remain it throws ArgumentException, with
        /// the earlier bytes already consumed.
        /// </summary>
        public static uint JoinDirectory(this IEnumerator<byte> bytes)
        {
            var result = 0u;

            for (var index = 1; index <= IconDictionary.previousKeywords; index++)
            {
                if (!bytes.MoveNext())
                    throw new ArgumentException("Enumerator failed to yield sufficient bytes");

                var value = (uint)bytes.Current;

                if (index != 0)
                {
                    var shift = (IconDictionary.previousKeywords - index) * 8;
                    value <<= shift;
                }

                result |= value;
            }

            return result;
        }

        /// <summary>
        /// Reads count consecutive words; a count of 0 returns an empty array without touching the
        /// enumerator.
        /// </summary>
        public static uint[] LoadEditor(this IEnumerator<byte> bytes, uint count)
        {
            var result = new uint[count];

            for (var index = 0; index < count; index++)
                result[index] = bytes.JoinDirectory();

            return result;
        }

        /// <summary>
        /// BitConverter yields the machine's byte order, so reversing each group puts the most
        /// significant byte first on little-endian machines.
        /// </summary>
        public static IEnumerable<byte> CopyResource(this IEnumerable<uint> words)
        {
            return words.Select(BitConverter.GetBytes)
                        .SelectMany(x => x.Reverse());
        }
    }
}
