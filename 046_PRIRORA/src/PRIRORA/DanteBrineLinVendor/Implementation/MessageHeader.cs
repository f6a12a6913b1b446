/*
 * Holds the four fields of the 16-byte header, each a big-endian uint32 on the wire. Type and Unit
 * can hold undefined enum values because the parser casts them unchecked. Composed headers always
 * carry sequence 0.
 */
using System;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public struct MessageHeader
    {
        internal MessageHeader(uint size, Constants.Type type, Constants.Unit unit, uint sequence)
        {
            this.size = size;
            this.type = type;
            this.unit = unit;
            this.sequence = sequence;
        }

        public uint Size => size;
        public Constants.Type Type => type;
        public Constants.Unit Unit => unit;
        public uint Sequence => sequence;

        private readonly uint size;
        private readonly Constants.Type type;
        private readonly Constants.Unit unit;
        private readonly uint sequence;
    }
}
