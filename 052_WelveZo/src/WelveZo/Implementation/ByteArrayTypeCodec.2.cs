using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Type codec for <c>byte[]</c> type.
    /// </summary>
    [Type(typeof(byte[]))]
    internal sealed class ByteArrayTypeCodec : TypeCodec
    {
        /// <summary>
        /// Encodes the specified object into a stream of words.
        /// </summary>
        /// <param name="obj">The object to encode; a <c>byte[]</c> value.</param>
        /// <returns>The words corresponding to <paramref name="obj"/>.</returns>
        public override IEnumerable<uint> Encode(object obj)
        {
            byte[] value = obj as byte[];
            PriroraAssert.Assert(value != null);
            // Each byte widens to a whole word, so a 3-byte array becomes 3 words; the result is
            // lazy and reads the array when enumerated, not when Encode returns.
            return value.Select(x => (uint)x);
        }

        /// <summary>
        /// Decodes a <c>byte[]</c> value from the specified buffer.
        /// </summary>
        /// <param name="reader">The buffer from which to read.</param>
        /// <param name="maxWords">The maximum number of words to consume from <paramref name="reader"/>.</param>
        /// <returns><paramref name="maxWords"/> (or fewer) words from the start of the buffer, decoded
        /// as a <c>byte[]</c> value.</returns>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            var result = new List<byte>();

            // Stops at maxWords or the end of the stream, whichever comes first, so a short buffer
            // gives a shorter array instead of throwing; zero maxWords gives an empty array.
            for(uint i = 0; i < maxWords && reader.BaseStream.Position < reader.BaseStream.Length; i++)
            {
                // Only the low 8 bits of each word are kept; a word of 0x00000141 decodes as 0x41.
                result.Add((byte)reader.ReadUInt32BigEndian());
            }
            return result.ToArray();
        }
    }
}
