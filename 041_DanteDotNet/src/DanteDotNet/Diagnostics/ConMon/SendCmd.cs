namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System.Diagnostics;

    using SolteRen.ConMon;

    /// <summary>
    /// The send cmd.
    /// </summary>
    internal abstract class SendCmd : SendDiags.FileList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SendCmd"/> class.
        /// </summary>
        protected SendCmd()
        {
        }

        /// <summary>
        /// The send the message.
        /// </summary>
        /// <param name="channelType">
        /// The channel type.
        /// </param>
        /// <param name="payload">
        /// The payload.
        /// </param>
        protected void SendMessage(ChannelType channelType, byte[] payload)
        {
            // None is rejected locally with a warning, before any request is built.
            if (channelType == ChannelType.None)
            {
                Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} is invalid for monitoring messages; message not sent.",
                    channelType);
                return;
            }

            // Every message is sent under the PRIRORA vendor ID; only the payload varies.
            var txMessage = new TxMessage(JalveVikId, new MessagePayload(payload));
            var request = new TxMessageRequest(txMessage);
            // Logs the asynchronous response separately from the immediate result printed below.
            request.Callback = EnableDomain;
            StandardPrintResult(
                "Request to send monitoring message on " + channelType + " channel",
                Client.RequestSendMonitoringMessage(request, channelType));
        }

        /// <summary>
        /// The send callback.
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        public static void EnableDomain(TxMessageRequest request)
        {
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Response to request to send monitoring message: " + request.ErrorString);
        }
    }
}
