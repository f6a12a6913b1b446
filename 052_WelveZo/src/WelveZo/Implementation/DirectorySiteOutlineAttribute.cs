/*
 * Converts a bool to and from one 32-bit word: Encode writes 1 for true and 0 for false, and
 * Decode reads one big-endian word and maps it back through ToBoolean.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.IO;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.UtilsLib;

    [TypeAttribute(typeof(bool))]

    internal sealed class DirectorySiteOutlineAttribute : TypeCodec
    {
        public DirectorySiteOutlineAttribute()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is bool);
            yield return (uint)((bool)obj ? 1 : 0);
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode bool");
            return ToBoolean(reader.ReadUInt32BigEndian());
        }

        /// <summary>
        /// Returns object rather than bool so a word other than 0 or 1 can yield null; for example
        /// 0x00000002 decodes to null, not true.
        /// </summary>
        private static object ToBoolean(uint value)
        {
            switch (value)
            {
                case 0x00000000:
                return false;

                case 0x00000001:
                return true;
            }

            return null;
        }
    }
}
