/*
 * Converts between 32-bit unsigned values and byte sequences in big-endian order: ReadUInt32 pulls
 * four bytes from an enumerator most significant first, ReadUInt32s repeats that a given number of
 * times into an array, and ToBigEndianBytes flattens values back into bytes in the same order.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    using System;

    internal static class BigEndianConversion
    {
        public const int UInt32Bytes = 4;

        public static uint ReadUInt32(this IEnumerator<byte> byteEnumerator)
        {
            UInt32 f = 0;

            // Byte i is shifted left by (4 - i) * 8 bits, so bytes 0x12, 0x34, 0x56, 0x78 become
            // 0x12345678; if fewer than four bytes remain, ArgumentException is thrown.
            for (Int32 i = 1; i <= UInt32Bytes; i++)
            {
                if (byteEnumerator.MoveNext() == false)
                {
                    throw new ArgumentException("Enumerator failed to yield sufficient bytes");
                }

                UInt32 t = byteEnumerator.Current;

                if (i != 0)
                {
                    Int32 shift = (UInt32Bytes - i) * 8;

                    t <<= shift;
                }

                f |= t;
            }

            return f;
        }

        public static uint[] ReadUInt32s(this IEnumerator<byte> byteEnumerator, UInt32 count)
        {
            UInt32[] conversionResults = new UInt32[count];

            for (Int32 i = 0; i < count; i++)
            {
                conversionResults[i] = byteEnumerator.ReadUInt32();
            }

            return conversionResults;
        }

        public static IEnumerable<byte> ToBigEndianBytes(this IEnumerable<uint> values)
        {
            IEnumerable<Byte[]> convertedUInts = values.Select(BitConverter.GetBytes);

            // Evaluated lazily; reversing BitConverter's bytes puts the most significant byte
            // first on a little-endian host.
            return convertedUInts.SelectMany(ReverseBytes);
        }

        static IEnumerable<byte> ReverseBytes(byte[] bytes)
        {
            return bytes.Reverse();
        }
    }
}
