using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Type codec for <c>float</c> type.
    /// </summary>
    [Type(typeof(float))]
    internal sealed class FloatTypeCodec : TypeCodec
    {
        /// <summary>
        /// Encodes the specified object into a stream of words.
        /// </summary>
        /// <param name="obj">The object to encode; a <c>float</c> value.</param>
        /// <returns>A word representing <paramref name="obj"/> as an IEEE float.</returns>
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is float);
            // Reinterprets the float's bits, not its value: 1.0f becomes 0x3F800000. GetBytes and
            // ToUInt32 use the same host byte order, so the round trip keeps the bits on any
            // platform.
            byte[] data = BitConverter.GetBytes((float)obj);
            yield return BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Decodes a <c>float</c> from the specified buffer.
        /// </summary>
        /// <param name="reader">The reader from which to read.</param>
        /// <param name="maxWords">The maximum number of words to consume from <paramref name="reader"/>.</param>
        /// <returns>The first N words from the start of the buffer, where N is the minimum number
        /// of words required to encode a <c>float</c> value.</returns>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode float");
            // The big-endian read yields the bit pattern as a uint, and the two BitConverter calls
            // turn those bits back into a float without numeric conversion, mirroring Encode.
            return BitConverter.ToSingle(BitConverter.GetBytes(reader.ReadUInt32BigEndian()), 0);
        }
    }
}
