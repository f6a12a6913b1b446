/*
 * Encodes a Colour as one 32-bit word; the class is tagged with the Type attribute for Colour.
 */
using System;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Codec for encoding colour values.
    /// </summary>
    [Type(typeof (Colour))]
    public class ColourTypeCodec : TypeCodec
    {
        public ColourTypeCodec()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is Colour);
            var value = (Colour) obj;
            // Packs red at bit 16, green at bit 8 and blue at bit 0; red 0x12, green 0x34 and blue
            // 0x56 give 0x00123456.
            yield return (uint)(value.Red << 16 | value.Green << 8 | value.Blue);
        }
    }
}
