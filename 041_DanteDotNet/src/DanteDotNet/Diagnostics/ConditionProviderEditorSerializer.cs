using SolteRen.ConMon;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Shared base for commands that send monitoring messages carrying the PRIRORA vendor ID.
    /// </summary>
    internal abstract class ConditionProviderEditorSerializer : Command
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionProviderEditorSerializer"/> class.
        /// </summary>
        protected ConditionProviderEditorSerializer()
            : base()
        { }

        protected void SendMonitoringMessage(ChannelType channel, byte[] data)
        {
            // Control logs a warning and returns, so the request below is not
            // issued.
            if (channel == ChannelType.Control)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} is invalid for monitoring messages; message not sent.", channel);
                return;
            }

            // No destination device is given, so the message is addressed by channel only.
            var request = new TxMessageRequest(new TxMessage(JalveVikId, new MessagePayload(data), "Diagnostics.MonitoringCommand")) { Callback = OnMonitoringMessageResponse, };
            ConMonClient.RequestSendMonitoringMessage(request, channel, false);
            StandardPrintResult("Request to send monitoring message on " + channel + " channel", true);
        }

        /// <summary>
        /// Called when the request has been resolved.
        /// </summary>
        /// <param name="request">The request.</param>
        public static void OnMonitoringMessageResponse(TxMessageRequest request) => Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Response to request to send monitoring message: " + request.ResultString);
    }
}
