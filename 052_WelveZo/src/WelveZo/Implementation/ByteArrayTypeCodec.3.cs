/*
 * Encodes a byte array as one word per byte, and decodes words back into bytes until the word
 * budget or the stream runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof (byte[]))]
    internal sealed class ByteArrayTypeCodec : TypeCodec
    {
        #region Overrides of TypeCodec

        /// <inheritdoc/>
        public override IEnumerable<uint> Encode(object obj)
        {
            var bytes = obj as byte[];
            PriroraAssert.Assert(bytes != null);
            // Each byte is widened to a whole word, so the byte 0xAB becomes the word 0x000000AB.
            return from value in bytes select (uint) value;
        }

        /// <inheritdoc/>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            var bytes = new List<byte>();

            var count = 0u;
            // Reading stops after maxWords words or at the end of the stream. With maxWords set to
            // 0, nothing is read and an empty array is returned.
            while (count++ < maxWords && reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // The cast keeps only the low 8 bits of each word read.
                bytes.Add((byte) BinaryReaderHelpers.ReadUInt32BigEndian(reader));
            }

            return bytes.ToArray();
        }

        #endregion
    }
}
