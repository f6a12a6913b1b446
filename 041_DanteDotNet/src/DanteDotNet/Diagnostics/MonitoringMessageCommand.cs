/*
 * Shared base for commands that send a monitoring message. Subclasses choose the channel and data,
 * and SendMonitoringMessage builds the message, queues it on ConMonClient and prints the outcome,
 * while OnMonitoringResponse traces the later result.
 */
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.DanteAPI;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Base class for commands that send monitoring messages with JalveVikId. The message has no
    /// destination device.
    /// </summary>
    internal abstract class MonitoringMessageCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        protected MonitoringMessageCommand() { }

        protected void SendMonitoringMessage(ChannelType channel, byte[] data)
        {
            // Control is refused with a warning trace and nothing is queued; unicast control goes
            // through RequestSendControlMessage instead.
            if (channel == ChannelType.Control)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} is invalid for monitoring messages; message not sent.", channel);
                return;
            }

            TxMessageRequest request = new TxMessageRequest(new TxMessage(JalveVikId, new MessagePayload(data), "Diagnostics.MonitoringCommand"))
            {
                Callback = OnMonitoringResponse
            };

            ConMonClient.RequestSendMonitoringMessage(request, channel);

            // Printed as true whenever this line is reached; the delivery outcome is known only
            // when OnMonitoringResponse runs.
            StandardPrintResult($"Request to send monitoring message on {channel} channel", true);
        }

        public static void OnMonitoringResponse(TxMessageRequest request)
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Response to request to send monitoring message: {request.ResultString}");
        }
    }
}
