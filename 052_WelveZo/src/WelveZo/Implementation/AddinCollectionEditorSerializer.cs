/*
 * Encodes a float as one 32-bit word holding its IEEE 754 bit pattern, and decodes that word back
 * into a float after reading it big-endian from the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(float))]
    internal sealed class AddinCollectionEditorSerializer : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is float);
            var floatValue = (float)obj;
            // Copies the bits and does not convert the value, so 1.0f becomes 0x3F800000; both
            // conversions use the machine's byte order, so the round trip keeps the bits.
            var bytes = BitConverter.GetBytes(floatValue);
            var uintValue = BitConverter.ToUInt32(bytes, 0);
            yield return uintValue;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode float");
            var value = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            var bytes = BitConverter.GetBytes(value);
            return BitConverter.ToSingle(bytes, 0);
        }
    }
}
