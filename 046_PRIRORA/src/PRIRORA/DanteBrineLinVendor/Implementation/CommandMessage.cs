/*
 * Holds the decoded six-byte body of a command message as immutable fields, set only through the
 * internal constructor the parser calls.
 */
using System;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public struct CommandMessage
    {
        internal CommandMessage(byte command, byte ack, ushort data, byte ackReq, byte rc)
        {
            this.command = command;
            this.ack = ack;
            this.data = data;
            this.ackReq = ackReq;
            this.rc = rc;
        }

        internal byte Command => command;
        internal byte Ack => ack;
        /// <summary>
        /// Taken from wire bytes 2 and 3, read big-endian. For a channel command with channel 2 and
        /// value 5 this is 0x0205, that is 517.
        /// </summary>
        internal ushort Data => data;
        internal byte AckReq => ackReq;
        internal byte Rc => rc;

        private readonly byte command;
        private readonly byte ack;
        private readonly ushort data;
        private readonly byte ackReq;
        private readonly byte rc;
    }
}

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
