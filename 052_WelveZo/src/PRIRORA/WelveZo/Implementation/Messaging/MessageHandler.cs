using System;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Messaging
{
    /// <summary>
    /// Singleton used for handling messages
    /// </summary>
    public sealed class MessageHandler : VendorMessageHandler
    {
        MessageHandler()
        {
        }

        static readonly Lazy<MessageHandler> _lazy = new Lazy<MessageHandler>(() => new MessageHandler());

        /// <summary>
        /// Singleton instance of message handler
        /// </summary>
        public static MessageHandler Instance => _lazy.Value;

        /// <summary>
        /// Vendor ID of the Prirora vendor
        /// </summary>
        public override VendorId VendorId
        {
            get { return Constants.JalveVikId; }
        }

        private void HandleMessage(RxMessage rxMessage, ChannelType channel, ChannelDirection direction)
        {
            PriroraAssert.Assert(rxMessage != null);

            var Instruction = MessageDecoder.Instance.Decode(rxMessage, channel, direction);

            if (Instruction == null)
            {
                return;
            }

            OnReceivedInstruction(new InstructionEventArgs(Instruction, channel, direction));
        }

        /// <summary>
        /// <see cref="VendorMessageHandler.HandleControlMessage"/>
        /// </summary>
        /// <param name="message"><see cref="VendorMessageHandler.HandleControlMessage"/></param>
        protected override void HandleControlMessage(RxMessage message)
        {
            HandleMessage(message, ChannelType.Control, ChannelDirection.TX);
        }

        /// <summary>
        /// <see cref="VendorMessageHandler.HandleMonitoringMessage"/>
        /// </summary>
        /// <param name="message"><see cref="VendorMessageHandler.HandleMonitoringMessage"/></param>
        /// <param name="channel"><see cref="VendorMessageHandler.HandleMonitoringMessage"/></param>
        /// <param name="direction"><see cref="VendorMessageHandler.HandleMonitoringMessage"/></param>
        protected override void HandleMonitoringMessage(RxMessage message, ChannelType channel, ChannelDirection direction)
        {
            HandleMessage(message, channel, direction);
        }

        /// <summary>
        /// <para>Occurs when an instruction has been received.</para>
        /// </summary>
        public event EventHandler<InstructionEventArgs> ReceivedInstruction;

        void OnReceivedInstruction(InstructionEventArgs args)
        {
            var handler = ReceivedInstruction;
            handler?.Invoke(this, args);
        }
    }
}
