/*
 * Converts between bytes and 32-bit words in big-endian order: ReadWord builds one word from four
 * bytes, ReadWords repeats it a fixed number of times, and ToBytes splits each word back into four
 * bytes, most significant first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ByteWordConversion
    {
        public const Int32 WordByteLength = sizeof(UInt32);

        public static UInt32 ReadWord(this IEnumerator<Byte> byteEnumerator)
        {
            UInt32 output = 0;

            for (Int32 i = 1; i <= ByteWordConversion.WordByteLength; i++)
            {
                // Fewer than four remaining bytes throws ArgumentException, and the bytes already
                // taken stay consumed.
                if (!byteEnumerator.MoveNext())
                    throw new ArgumentException("Enumerator failed to yield sufficient bytes");

                UInt32 val = byteEnumerator.Current;

                if (i != 0)
                {
                    // i runs from 1 to 4, so the first byte moves up 24 bits and the last 0; bytes
                    // 0x01, 0x02, 0x03, 0x04 give 0x01020304.
                    Int32 shlBitCount = (ByteWordConversion.WordByteLength - i) * 8;

                    val <<= shlBitCount;
                }

                output |= val;
            }

            return output;
        }

        public static UInt32[] ReadWords(this IEnumerator<Byte> byteEnumerator, UInt32 wordCount)
        {
            var output = new UInt32[wordCount];

            for (UInt32 i = 0; i < wordCount; i++)
                output[i] = ReadWord(byteEnumerator);

            return output;
        }
        
        public static IEnumerable<Byte> ToBytes(this IEnumerable<UInt32> words)
        {
            // Reversing the BitConverter bytes gives most-significant-first order on a
            // little-endian host, matching what ReadWord expects.
            return words
                .Select(BitConverter.GetBytes)
                .SelectMany(x => x.Reverse());
        }
    }
}
