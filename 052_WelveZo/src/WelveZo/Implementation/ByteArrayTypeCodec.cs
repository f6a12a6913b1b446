/*
 * Codec that carries a byte array as one 32-bit word per byte, widening each byte on encode and
 * keeping each word's low byte on decode.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using SolteRen;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof (byte[]))]
    internal sealed class ByteArrayTypeCodec : TypeCodec
    {
        public ByteArrayTypeCodec()
        {
        }

        public override System.Collections.Generic.IEnumerable<uint> Encode(object obj)
        {
            var bytes = obj as byte[];
            PriroraAssert.Assert(bytes != null);
            // Each byte becomes its own word: {0x0A, 0xFF} yields 0x0000000A and 0x000000FF. The
            // sequence is built lazily.
            return bytes.Select(value => (uint) value);
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            var byteList = new List<byte>();
            uint word = 0;
            // Reads at most maxWords words and stops early at the end of the stream; maxWords 0
            // gives an empty array.
            while (word++ < maxWords && (reader.BaseStream.Position < reader.BaseStream.Length))
            {
                // The cast keeps only the low 8 bits, so 0x00000141 becomes 0x41.
                byteList.Add((byte) BinaryReaderHelpers.ReadUInt32BigEndian(reader));
            }
            return byteList.ToArray();
        }
    }
}
#pragma warning restore 1591
