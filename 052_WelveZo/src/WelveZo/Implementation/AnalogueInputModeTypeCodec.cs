/*
 * Converts an AnalogueInputMode to and from one 32-bit word that holds the enum's numeric value;
 * Encode writes it and Decode reads it back.
 */
using System;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof (AnalogueInputMode))]
    internal sealed class AnalogueInputModeTypeCodec : TypeCodec
    {
        public AnalogueInputModeTypeCodec()
        {
        }

        public override System.Collections.Generic.IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is AnalogueInputMode);
            var data = (AnalogueInputMode) obj;
            // Yields the enum's numeric value as the single word.
            yield return (uint) data;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode " + typeof (AnalogueInputMode));
            // Reads one big-endian word and casts it with no range check, so a number matching no
            // defined mode comes back as an unnamed enum value.
            return (AnalogueInputMode) BinaryReaderHelpers.ReadUInt32BigEndian(reader);
        }
    }
}
