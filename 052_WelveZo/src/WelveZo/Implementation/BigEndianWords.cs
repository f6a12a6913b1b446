/*
 * Converts between byte streams and 32-bit words in big-endian order: ReadWord builds one word
 * from the next four bytes, most significant first, ReadWords repeats that a given number of
 * times, and ToBytes flattens words back into bytes with the high byte first.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class BigEndianWords
    {
        public const int BytesPerWord = 4;

        public static uint ReadWord(this IEnumerator<byte> bytes)
        {
            uint result = 0u;
            for (int index = 1; index <= 4; index++)
            {
                if (!bytes.MoveNext())
                {
                    // Running out of bytes mid-word throws ArgumentException, which
                    // ConditionSetSerializer catches and rewraps.
                    throw new ArgumentException("Enumerator failed to yield sufficient bytes");
                }
                uint value = bytes.Current;
                if (index != 0)
                {
                    // For index 1 to 4 the shift is 24, 16, 8 and 0, so the bytes 0x12 0x34 0x56
                    // 0x78 give 0x12345678.
                    int shift = (4 - index) * 8;
                    value <<= shift;
                }
                result |= value;
            }
            return result;
        }

        public static uint[] ReadWords(this IEnumerator<byte> bytes, uint count)
        {
            uint[] words = new uint[(int)count];
            for (int index = 0; (long)index < (long)(ulong)count; index++)
            {
                words[index] = bytes.ReadWord();
            }
            return words;
        }

        public static IEnumerable<byte> ToBytes(this IEnumerable<uint> words)
        {
            // BitConverter returns bytes in machine order, so reversing them yields big-endian
            // output on a little-endian machine.
            return words.Select(word => BitConverter.GetBytes(word))
                        .SelectMany(wordBytes => wordBytes.Reverse());
        }
    }
}
