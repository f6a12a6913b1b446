using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof (float))]
    internal sealed class FloatTypeCodec : TypeCodec
    {
        #region Overrides of TypeCodec

        /// <summary>
        /// Encodes a value of this type to a word.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is float);
            var value = (float) obj;
            // BitConverter uses machine byte order both here and in Decode, so the word carries
            // the float's IEEE bit pattern unchanged.
            var bytes = BitConverter.GetBytes(value);
            yield return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Decodes a value of this type from the reader.
        /// </summary>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode float");

            // Reinterprets the word's bits as a float with no numeric conversion, so 0x3F800000
            // decodes to 1.0f.
            return BitConverter.ToSingle(BitConverter.GetBytes(BinaryReaderHelpers.ReadUInt32BigEndian(reader)), 0);
        }

        #endregion
    }
}
