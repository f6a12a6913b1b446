using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Type codec for <see cref="bool"/> type.
    /// </summary>
    [Type(typeof(bool))]
    internal sealed class BooleanTypeCodec : TypeCodec
    {
        /// <summary>
        /// Encodes the specified object into a stream of words.
        /// </summary>
        /// <param name="obj">The object to encode; a <see cref="bool"/> value.</param>
        /// <returns>The first word encoding <paramref name="obj"/>, where <c>false</c> is encoded
        /// as 0 and <c>true</c> is encoded as 1.</returns>
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is bool);
            // A yield iterator, so the type assert only fires once the sequence is enumerated.
            yield return (bool)obj ? 0x01u : 0x00u;
        }

        /// <summary>
        /// Decodes a <see cref="bool"/> from the specified buffer.
        /// </summary>
        /// <param name="reader">The buffer from which to read.</param>
        /// <param name="maxWords">The maximum number of words to consume from <paramref name="reader"/>.</param>
        /// <returns>The first word from the start of the buffer, decoded
        /// as a <see cref="bool"/> value, or <c>null</c> if the word is neither 0 nor 1.</returns>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode bool");
            uint value = reader.ReadUInt32BigEndian();
            // Only 0 and 1 are accepted; any other word, such as 2, yields null rather than true,
            // so callers must handle a null result.
            switch(value)
            {
                case 0x00: return false;
                case 0x01: return true;
                default: return null;
            }
        }
    }
}
