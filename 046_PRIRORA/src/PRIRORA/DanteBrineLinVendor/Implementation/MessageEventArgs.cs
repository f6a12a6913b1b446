/*
 * Base event arguments for each parsed message: header, sending device id, channel type and
 * direction, all fixed at construction. The parser returns this class directly for header-only
 * types and returns subclasses that add a Body for unit change and command messages.
 */
using System;
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(MessageHeader header, DeviceId deviceId, ChannelType channelType, ChannelDirection direction = ChannelDirection.RX)
        {
            this.deviceId = deviceId;
            this.channelType = channelType;
            this.direction = direction;
            this.header = header;
        }

        public DeviceId DeviceId => deviceId;
        public ChannelType ChannelType => channelType;
        public ChannelDirection Direction => direction;
        public MessageHeader Header => header;

        private readonly DeviceId deviceId;
        private readonly ChannelType channelType;
        private readonly ChannelDirection direction;
        private readonly MessageHeader header;
    }
}
