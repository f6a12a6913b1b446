/*
 * Holds the six-byte command body that the parser reads after the header, and event arguments that
 * add that body to the header, source device and channel information every message carries.
 */
#region Using clause
using SolteRen.ConMon;
#endregion

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public class CommandMessage
    {
        /// <summary>
        /// Parameters arrive in the order the bytes appear on the wire; Unknown11 is the only
        /// two-byte field.
        /// </summary>
        public CommandMessage(byte unknown9, byte unknown10, ushort unknown11, byte unknown12, byte subCode)
        {
            Unknown9 = unknown9;
            Unknown10 = unknown10;
            Unknown11 = unknown11;
            Unknown12 = unknown12;
            SubCode = subCode;
        }

        public byte Unknown9 { get; }
        public byte Unknown10 { get; }
        public ushort Unknown11 { get; }
        public byte Unknown12 { get; }
        public byte SubCode { get; }
    }

    /// <summary>
    /// The parser returns this type only when the header type is Command.
    /// </summary>
    public class CommandMessageEventArgs : MessageEventArgs
    {
        public CommandMessageEventArgs(MessageHeader header, CommandMessage message, ushort sourceDeviceId, ChannelType containingLog,
            ChannelDirection messageDirection) : base(header, sourceDeviceId, containingLog, messageDirection)
        {
            Message = message;
        }

        public CommandMessage Message { get; }
    }
}
