/*
 * Codec that converts a bool to one 32-bit word (1 or 0) and decodes such a word back, where only
 * 0 and 1 count as valid.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof (bool))]
    internal sealed class BooleanTypeCodec : TypeCodec
    {
        public BooleanTypeCodec()
        {
        }

        public override System.Collections.Generic.IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is bool);
            // true becomes 1 and false becomes 0.
            var output = (bool) obj ? 1 : 0;
            yield return (uint) output;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode bool");
            // Consumes exactly one big-endian word even when its value is not a valid boolean.
            return DecodeBoolean(BinaryReaderHelpers.ReadUInt32BigEndian(reader));
        }

        private static object DecodeBoolean(uint value)
        {
            switch (value)
            {
                case 0:
                    return false;

                case 1:
                    return true;
            }

            // Any word other than 0 or 1, such as 2, decodes to null rather than to a bool, so
            // callers must check for null before unboxing.
            return null;
        }
    }
}
