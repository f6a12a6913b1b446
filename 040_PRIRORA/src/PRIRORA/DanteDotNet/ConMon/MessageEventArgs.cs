/*
 * Defines event argument types that wrap received messages. MonitoringMessageEventArgs adds
 * channel type and direction on top of MessageEventArgs, so a handler written for the base type
 * can also receive it. MeteringMessageEventArgs derives from EventArgs directly and wraps a
 * MeteringRxMessage instead.
 */
using System;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.ConMon
{
    public class MessageEventArgs : EventArgs
    {
        private readonly RxMessage message;

        public MessageEventArgs(RxMessage message)
        {
            this.message = message;
        }

        public RxMessage Message
        {
            get { return message; }
        }
    }

    public class MeteringMessageEventArgs : EventArgs
    {
        private readonly MeteringRxMessage message;

        public MeteringMessageEventArgs(MeteringRxMessage message)
        {
            this.message = message;
        }

        public MeteringRxMessage MeteringMessage
        {
            get { return message; }
        }
    }

    public class MonitoringMessageEventArgs : MessageEventArgs
    {
        private readonly ChannelType channelType;
        private readonly ChannelDirection channelDirection;

        public MonitoringMessageEventArgs(RxMessage message, ChannelType channelType, ChannelDirection channelDirection)
            : base(message)
        {
            this.channelType = channelType;
            this.channelDirection = channelDirection;
        }

        public ChannelType ChannelType
        {
            get { return channelType; }
        }

        public ChannelDirection ChannelDirection
        {
            get { return channelDirection; }
        }

        /// <summary>
        /// For example, the output is the channel type and direction, then "monitoring message:",
        /// then a line break, then the message's own text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} monitoring message:\n{2}", ChannelType, ChannelDirection, Message);
        }
    }
}
