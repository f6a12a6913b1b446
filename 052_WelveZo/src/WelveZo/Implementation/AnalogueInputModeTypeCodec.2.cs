using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Type codec for <see cref="AnalogueInputMode"/> type.
    /// </summary>
    [Type(typeof(AnalogueInputMode))]
    internal sealed class AnalogueInputModeTypeCodec : TypeCodec
    {
        /// <summary>
        /// Encodes the specified object into a stream of words.
        /// </summary>
        /// <param name="obj">The object to encode; a <see cref="AnalogueInputMode"/> value.</param>
        /// <returns>The first word encoding an <see cref="AnalogueInputMode"/> value.</returns>
        public override IEnumerable<uint> Encode(object obj)
        {
            // The assert runs on the first MoveNext, not at the call, because this is an iterator;
            // a caller that never enumerates never checks the type.
            PriroraAssert.Assert(obj is AnalogueInputMode);
            // The enum's underlying value goes out as one word, so renumbering an
            // AnalogueInputMode member changes what is sent and how received words decode.
            yield return (uint)(AnalogueInputMode)obj;
        }

        /// <summary>
        /// Decodes a <see cref="AnalogueInputMode"/> from the specified buffer.
        /// </summary>
        /// <param name="reader">The buffer from which to read.</param>
        /// <param name="maxWords">The maximum number of words to consume from <paramref name="reader"/>.</param>
        /// <returns>The first word from the start of the buffer, decoded
        /// as a <see cref="AnalogueInputMode"/> value.</returns>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode " + typeof(AnalogueInputMode));
            // Any word decodes, including values that match no defined member; the cast does not
            // check.
            return (AnalogueInputMode)reader.ReadUInt32BigEndian();
        }
    }
}
