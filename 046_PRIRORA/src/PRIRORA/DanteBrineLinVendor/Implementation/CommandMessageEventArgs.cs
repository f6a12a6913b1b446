/*
 * Event arguments for a command message: the base header, source device, channel type and
 * direction, plus the parsed command body. Direction defaults to RX.
 */
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public class CommandMessageEventArgs : MessageEventArgs
    {
        public CommandMessageEventArgs(MessageHeader header, CommandMessage body, DeviceId deviceId, ChannelType channelType, ChannelDirection direction = ChannelDirection.RX) : base(header, deviceId, channelType, direction)
        {
            this.body = body;
        }

        public CommandMessage Body => body;

        private readonly CommandMessage body;
    }
}
