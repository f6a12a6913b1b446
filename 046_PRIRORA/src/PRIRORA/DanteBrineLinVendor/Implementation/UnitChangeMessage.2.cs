/*
 * Holds the unit-change body read after the header: eight per-unit channel blocks followed by one
 * 32-bit value, eight 16-bit values and eight single bytes, in wire order. The event-argument
 * subclass attaches this body to the shared header and source information. All values are set once
 * in the constructor and only exposed through getters.
 */
#region Using clause
using SolteRen.ConMon;
#endregion

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public class UnitChangeMessage
    {
        public UnitChangeMessage(uint numberOfMessages, UnitChannelBlock[] unitChannelBlocks, uint unknown13,
            ushort[] unknown14, byte unknown15, byte unknown16, byte unknown17, byte unknown18, byte unknown19,
            byte unknown20, byte unknown21, byte unknown22)
        {
            // The parser always passes 8 here, equal to the number of blocks it reads.
            NumberOfMessages = numberOfMessages;
            UnitChannelBlocks = unitChannelBlocks;
            Unknown13 = unknown13;
            // The parser fills this with eight 16-bit values read after Unknown13.
            Unknown14 = unknown14;
            Unknown15 = unknown15;
            Unknown16 = unknown16;
            Unknown17 = unknown17;
            Unknown18 = unknown18;
            Unknown19 = unknown19;
            Unknown20 = unknown20;
            Unknown21 = unknown21;
            Unknown22 = unknown22;
        }

        public uint NumberOfMessages { get; }
        public UnitChannelBlock[] UnitChannelBlocks { get; }
        public uint Unknown13 { get; }
        public ushort[] Unknown14 { get; }
        public byte Unknown15 { get; }
        public byte Unknown16 { get; }
        public byte Unknown17 { get; }
        public byte Unknown18 { get; }
        public byte Unknown19 { get; }
        public byte Unknown20 { get; }
        public byte Unknown21 { get; }
        public byte Unknown22 { get; }
    }

    /// <summary>
    /// The parser returns this type only when the header type is UnitChange.
    /// </summary>
    public class UnitChangeMessageEventArgs : MessageEventArgs
    {
        public UnitChangeMessageEventArgs(MessageHeader header, UnitChangeMessage message, ushort sourceDeviceId, ChannelType containingLog,
            ChannelDirection messageDirection) : base(header, sourceDeviceId, containingLog, messageDirection)
        {
            Message = message;
        }

        public UnitChangeMessage Message { get; }
    }
}
