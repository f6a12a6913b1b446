/*
 * Reads and writes 32-bit words as four bytes each, most significant byte first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class WordSerialization
    {
        public const Int32 BytesPerWord = 4;

        public static UInt32 ReadUInt32(this IEnumerator<byte> bytes)
        {
            UInt32 value = 0;
            // The first byte lands in the top 8 bits, so 0x12, 0x34, 0x56, 0x78 read as
            // 0x12345678; running out of bytes partway throws ArgumentException.
            for (Int32 index = 1; index <= 4; index++)
            {
                if (!bytes.MoveNext())
                    throw new ArgumentException( "Enumerator failed to yield sufficient bytes" );

                UInt32 current = bytes.Current;
                if (index != 0)
                {
                    Int32 shift = ( 4 - index ) * 8;
                    current <<= shift;
                }
                value |= current;
            }
            return value;
        }

        public static UInt32 [] ReadUInt32Array(this IEnumerator<byte> bytes , UInt32 count)
        {
            // Reads count words in a row from the same enumerator, which advances by 4 × count
            // bytes.
            UInt32 [] words = new UInt32[count];
            for (Int32 index = 0; index < count; index++)
                words[index] = bytes.ReadUInt32();
            return words;
        }

        public static IEnumerable<byte> ToBigEndianBytes(this IEnumerable<UInt32> words)
        {
            // Each word's BitConverter bytes are reversed, so on a little-endian host 0x12345678
            // becomes 12 34 56 78.
            return words.Select( BitConverter.GetBytes ).SelectMany( wordBytes => wordBytes.Reverse() );
        }
    }
}
