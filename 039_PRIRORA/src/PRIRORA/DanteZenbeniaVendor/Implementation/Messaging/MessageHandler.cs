/*
 * Receives vendor messages for the vendor id in Constants through a single lazily created
 * instance. Control and monitoring messages both pass through MessageParser. Each message it
 * parses is raised to subscribers of ReceivedMessage.
 */
using PRIRORA.DanteDotNet.ConMon;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteZenbeniaVendor.Implementation;
using System;

namespace PRIRORA.DanteZenbeniaVendor.Implementation.Messaging
{
    public class MessageHandler : VendorMessageHandler
   {
        private MessageHandler()
        {
        }

        private static readonly Lazy<MessageHandler> instance = new Lazy<MessageHandler>(() => new MessageHandler());

        public static MessageHandler Instance
        {
            get
            {
                return instance.Value;
            }
        }

        public override VendorId VendorId => Constants.ZenbeniaVendorId;

        /// <summary>
        /// A NotSupportedException from the parser for an unknown command is not caught here and
        /// leaves this method.
        /// </summary>
        private void HandleMessageCommon(RxMessage message, ChannelType channelType, ChannelDirection direction)
        {
            // MessageParser returns null for payloads it rejects or does not raise, and those are
            // dropped here.
            var messageEventArgs = MessageParser.Instance.HandleMessageCommon(message, channelType, direction);

            if (messageEventArgs != null)
            {
                OnReceivedMessage(messageEventArgs);
            }
        }

        protected override void HandleControlMessage(RxMessage message)
        {
            // Control messages carry no channel or direction of their own, so they are tagged
            // Control and TX.
            HandleMessageCommon(message, ChannelType.Control, ChannelDirection.TX);
        }

        protected override void HandleMonitoringMessage(RxMessage message, ChannelType channel, ChannelDirection direction)
        {
            HandleMessageCommon(message, channel, direction);
        }

        public event EventHandler<DeviceMessageEventArgs> ReceivedMessage;

        private void OnReceivedMessage(DeviceMessageEventArgs e)
        {
            // With no subscribers nothing happens; handlers run synchronously on the thread that
            // delivered the message.
            ReceivedMessage?.Invoke(this, e);
        }
    }
}
