/*
 * Holds the fields of one 16-byte channel block within a unit-change message. The parser fills the
 * fields in wire order, and the 5 padding bytes at the end of each block are not kept.
 */
#region Using clause
#endregion

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public class UnitChannelBlock
    {
        /// <summary>
        /// Unknown0 is the only signed 16-bit field and Unknown7 the only signed byte; the fields
        /// take 11 of the block's 16 bytes.
        /// </summary>
        public UnitChannelBlock(short unknown0, ushort unknown1, byte unknown2, byte unknown3, byte unknown4, byte unknown5,
            byte unknown6, sbyte unknown7, byte unknown8)
        {
            Unknown0 = unknown0;
            Unknown1 = unknown1;
            Unknown2 = unknown2;
            Unknown3 = unknown3;
            Unknown4 = unknown4;
            Unknown5 = unknown5;
            Unknown6 = unknown6;
            Unknown7 = unknown7;
            Unknown8 = unknown8;
        }

        public short Unknown0 { get; }
        public ushort Unknown1 { get; }
        public byte Unknown2 { get; }
        public byte Unknown3 { get; }
        public byte Unknown4 { get; }
        public byte Unknown5 { get; }
        public byte Unknown6 { get; }
        public sbyte Unknown7 { get; }
        public byte Unknown8 { get; }
    }
}
