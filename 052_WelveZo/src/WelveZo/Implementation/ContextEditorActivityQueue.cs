using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Serializes a UInt32 value.
    ///
    /// Serialized data is a UInt32 in big endian format.
    /// </summary>
    [PRIRORA.WelveZo.Type(typeof(uint))]
    internal sealed class ContextEditorActivityQueue : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            // A boxed uint is used as is; otherwise the boxed value must be an int.
            // Negative ints keep their bit pattern.
            yield return obj is uint u ? u : (uint) (int) obj;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode UInt32");
            return reader.ReadUInt32BigEndian();
        }
    }
}
