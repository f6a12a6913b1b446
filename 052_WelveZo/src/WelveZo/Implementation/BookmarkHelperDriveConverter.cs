/*
 * Converts an int to one 32-bit word by reinterpreting its bits as unsigned, and reads it back
 * from one big-endian word. In an unchecked context, -1 becomes 0xFFFFFFFF and returns to -1.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(int))]
    internal sealed class BookmarkHelperDriveConverter : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            // The unboxing cast throws InvalidCastException unless obj is a boxed int.
            yield return (uint)(int)obj;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode int");
            return (int) BinaryReaderHelpers.ReadUInt32BigEndian(reader);
        }

    }
}
