/*
 * Encodes a bool as one word, 1 for true and 0 for false, and decodes it by reading one word with
 * ReadUInt32BigEndian.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof (bool))]
    internal sealed class BoolTypeCodec : TypeCodec
    {
        #region Overrides of TypeCodec

        /// <summary>
        /// Encodes a value of this type to a word.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is bool);
            yield return (bool) obj ? 1u : 0u;
        }

        /// <summary>
        /// Decodes a bool from the reader.
        /// </summary>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode bool");
            // The result is null rather than a bool when the word is neither 0 nor 1, so callers
            // have to allow for a null value.
            return ToBool(BinaryReaderHelpers.ReadUInt32BigEndian(reader));
        }

        #endregion

        private static object ToBool(uint word)
        {
            // Only the exact values 0 and 1 map to a bool. For example, a word of 2 yields null,
            // not true.
            switch (word)
            {
                case 0u:
                    return false;
                case 1u:
                    return true;
                default:
                    return null;
            }
        }
    }
}
