using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Codec for single 32-bit unsigned values, always encoded as exactly one big-endian word.
    /// </summary>
    [Type(typeof(UInt32))]
    internal sealed class FunctionStackDirectoryManager : TypeCodec
    {
        public FunctionStackDirectoryManager()
        {

        }

        public override IEnumerable<UInt32> Encode(object obj)
        {
            // A boxed uint is taken as is; otherwise the boxed value must be an int, whose bits
            // the cast reinterprets as unsigned.
            yield return obj is UInt32 ? (UInt32)obj : (UInt32)(int)obj;
        }

        public override object Decode(BinaryReader reader, UInt32 maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode UInt32");

            return reader.ReadUInt32BigEndian();
        }
    }
}
