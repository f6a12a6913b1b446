/*
 * Encodes an AnalogueInputMode as one 32-bit word holding its underlying number, and decodes it
 * from one big-endian word.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(AnalogueInputMode))]
    internal sealed class GroupAttributeEditorSerializer : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is AnalogueInputMode);
            var mode = (AnalogueInputMode)obj;
            yield return (uint)mode;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode " + typeof(AnalogueInputMode));
            var value = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            // The cast does not check that the number is a defined member, so an unknown word
            // decodes to an enum value without a name.
            return (AnalogueInputMode) value;
        }
    }
}
