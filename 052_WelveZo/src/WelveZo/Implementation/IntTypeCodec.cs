using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Type codec for <c>int</c> type.
    /// </summary>
    [Type(typeof(int))]
    internal sealed class IntTypeCodec : TypeCodec
    {
        /// <summary>
        /// This codec's implementation of Encode.
        /// </summary>
        /// <param name="obj">An int value.</param>
        /// <returns>an enumerable containing the obj encoded.</returns>
        public override IEnumerable<uint> Encode(object obj)
        {
            // Negative values keep their two's-complement bits: -1 encodes as 0xFFFFFFFF. A
            // non-int argument throws an invalid cast exception on enumeration, as there is no
            // assert here.
            yield return (uint)(int)obj;
        }

        /// <summary>
        /// This codec's implementation of Decode.
        /// </summary>
        /// <param name="reader">Reader containing the encoded object in its first few
        /// bytes.</param>
        /// <param name="maxWords">The maximum amount of words that can be read from
        /// this encoded object.</param>
        /// <returns>(int)obj.</returns>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode int");
            // The unchecked cast turns words above 0x7FFFFFFF back into negative ints, so any
            // value round-trips exactly.
            return (int)reader.ReadUInt32BigEndian();
        }
    }
}
