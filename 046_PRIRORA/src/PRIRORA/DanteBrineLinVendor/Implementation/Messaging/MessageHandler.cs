using System;

using PRIRORA.DanteDotNet.ConMon;
using SolteRen.ConMon;
using PRIRORA.DanteBrineLinVendor.Implementation;

namespace PRIRORA.DanteBrineLinVendor.Implementation.Messaging
{
    /// <summary>
    /// Receives messages for the Brinelin vendor id and raises ReceivedMessage with the parsed
    /// result.
    /// </summary>
    public class MessageHandler : VendorMessageHandler
    {
        private MessageHandler() {}

        private static readonly Lazy<MessageHandler> instance = new Lazy<MessageHandler>(() => new MessageHandler());
        public static MessageHandler Instance => instance.Value;

        public override VendorId VendorId => Constants.BrineLinVendorId;

        private void HandleMessage(RxMessage message, ChannelType channelType, ChannelDirection direction)
        {
            var messageEventArgs = MessageParser.Instance.Parse(message, channelType, direction);
            // Parse never returns null as shown, so every message that parses raises the event.
            if (messageEventArgs != null)
            {
                OnReceivedMessage(messageEventArgs);
            }
        }

        /// <summary>
        /// Control messages carry no channel context, so they are reported as Control type with Rx
        /// direction.
        /// </summary>
        protected override void HandleControlMessage(RxMessage message)
        {
            HandleMessage(message, ChannelType.Control, ChannelDirection.RX);
        }

        protected override void HandleMonitoringMessage(RxMessage message, ChannelType channel, ChannelDirection direction)
        {
            HandleMessage(message, channel, direction);
        }

        public event EventHandler<MessageEventArgs> ReceivedMessage;

        private void OnReceivedMessage(MessageEventArgs message)
        {
            // Handlers run on whichever thread delivers the message to this handler.
            ReceivedMessage?.Invoke(this, message);
        }
    }
}
