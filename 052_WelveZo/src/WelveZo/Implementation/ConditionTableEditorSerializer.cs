/*
 * Encodes an int as one 32-bit word with the same bits, and decodes it from one big-endian word.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(int))]
    internal sealed class ConditionTableEditorSerializer : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            var intValue = (int)obj;
            // Keeps the two's-complement bits, so -1 becomes 0xFFFFFFFF, and the cast in Decode
            // turns that word back into -1.
            yield return (uint)intValue;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode int");
            var value = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            return (int) value;
        }
    }
}
