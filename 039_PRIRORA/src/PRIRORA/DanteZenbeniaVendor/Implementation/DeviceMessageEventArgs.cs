/*
 * Packages one parsed message for subscribers. It pairs the header and body with the sending
 * device's id and the channel type and direction the message arrived on. MessageParser builds
 * these, and MessageHandler raises them through its ReceivedMessage event.
 */
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteZenbeniaVendor.Implementation;
using System;

namespace PRIRORA.DanteZenbeniaVendor.Implementation
{
    public class DeviceMessageEventArgs : EventArgs
    {
        public DeviceMessageEventArgs(MessageHeader header, DeviceMessage body, DeviceId deviceId, ChannelType channelType, ChannelDirection direction = ChannelDirection.TX)
        {
            this.DeviceId = deviceId;
            this.ChannelType = channelType;
            this.Direction = direction;

            this.Header = header;
            this.Body = body;
        }

        public DeviceId DeviceId { get; }

        public ChannelType ChannelType { get; }

        public ChannelDirection Direction { get; }

        public MessageHeader Header { get; }

        public DeviceMessage Body { get; }
    }
}
