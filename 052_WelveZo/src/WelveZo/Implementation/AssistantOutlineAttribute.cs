/*
 * Converts an AnalogueInputMode to and from one 32-bit word: Encode yields the value cast to uint,
 * and Decode reads one big-endian word and casts it back.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.IO;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.UtilsLib;

    [TypeAttribute(typeof(AnalogueInputMode))]

    internal sealed class AssistantOutlineAttribute : TypeCodec
    {
        public AssistantOutlineAttribute()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is AnalogueInputMode);
            yield return (uint)(AnalogueInputMode)obj;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode " + typeof(AnalogueInputMode));
            // The cast is direct, so a word matching no named member still comes back as that raw
            // value.
            return (AnalogueInputMode)reader.ReadUInt32BigEndian();
        }
    }
}
