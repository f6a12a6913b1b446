/*
 * Codec that sends a float as its raw IEEE 754 bit pattern in one 32-bit word.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.IO;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using System.Runtime.CompilerServices;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof (float))]
    internal sealed class SingleTypeCodec : TypeCodec
    {
        public SingleTypeCodec()
        {
        }

        public override System.Collections.Generic.IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is float);
            float value = (float)obj;
            byte[] bytes = BitConverter.GetBytes(value);
            // GetBytes and ToUInt32 both use the host byte order, so the word is the float's bit
            // pattern; 1.0f gives 0x3F800000.
            yield return BitConverter.ToUInt32(bytes, 0);
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode float");
            // Reads one big-endian word and reverses the reinterpretation used in Encode, so
            // 0x3F800000 decodes to 1.0f.
            return BitConverter.ToSingle(BitConverter.GetBytes(BinaryReaderHelpers.ReadUInt32BigEndian(reader)), 0);
        }
    }
}
#pragma warning restore 1591
