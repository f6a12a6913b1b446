using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// The Type attribute ties this codec to AnalogueInputMode; the registry keys its type lookup
    /// on the codec's EncodedType.
    /// </summary>
    [Type(typeof (AnalogueInputMode))]
    internal sealed class AnalogueInputModeTypeCodec : TypeCodec
    {
        #region Overrides of TypeCodec

        /// <summary>
        /// Encodes an analogue input mode to a word.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is AnalogueInputMode);
            var mode = (AnalogueInputMode) obj;
            // The mode goes out as its numeric value in a single word.
            yield return (uint) mode;
        }

        /// <summary>
        /// Decodes an analogue input mode from the reader.
        /// </summary>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, $"At least one word is required to decode {typeof (AnalogueInputMode)}");
            // Any word value is cast to the enum, including values with no named member.
            return (AnalogueInputMode) BinaryReaderHelpers.ReadUInt32BigEndian(reader);
        }

        #endregion
    }
}
