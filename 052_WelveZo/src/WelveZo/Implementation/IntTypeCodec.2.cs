using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof (int))]
    internal sealed class IntTypeCodec : TypeCodec
    {
        #region Overrides of TypeCodec

        /// <summary>
        /// Encodes a value of this type to a word.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj)
        {
            // Unlike the other codecs this one has no type assert, so a non-int object fails at
            // the unboxing cast.
            yield return (uint) (int) obj;
        }

        /// <summary>
        /// Decodes an int from the reader.
        /// </summary>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode int");
            // Reading the word back as int restores negatives: 0xFFFFFFFF decodes to -1.
            return (int) BinaryReaderHelpers.ReadUInt32BigEndian(reader);
        }

        #endregion
    }
}
