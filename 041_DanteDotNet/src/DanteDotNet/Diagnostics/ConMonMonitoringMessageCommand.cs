/*
 * Base for commands that send a monitoring message on a non-control channel. Subclasses pass a
 * channel and payload bytes to SendMonitoringMessage, which wraps them in a request with a
 * completion callback and hands it to the ConMon client.
 */
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using System;
using System.Diagnostics;
using SolteRen.ConMon;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal abstract class ConMonMonitoringMessageCommand : ConMon.Command
    {
        protected ConMonMonitoringMessageCommand()
        {
        }

        protected void SendMonitoringMessage(ChannelType channel, byte[] data)
        {
            // Control traffic goes through RequestSendControlMessage with a destination device, so
            // this path refuses it and sends nothing.
            if (channel == ChannelType.Control)
            {
                ConMon.Command.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} is invalid for monitoring messages; message not sent.", new object[]
                {
                channel
                });
                return;
            }
            // No destination device is given here, unlike the four-argument TxMessage used by the
            // control command.
            var txMessageRequest = new TxMessageRequest(new TxMessage(ConMon.Command.JalveVikId, new MessagePayload(data), "Diagnostics.MonitoringCommand"))
            {
                Callback = new System.Action<TxMessageRequest>(ExtractMemory)
            };
            ConMonClient.RequestSendMonitoringMessage(txMessageRequest, channel, false);
            ConMon.Command.StandardPrintResult("Request to send monitoring message on " + channel + " channel", true);
        }

        public static void ExtractMemory(TxMessageRequest request)
        {
            ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send monitoring message: " + request.ResultString);
        }
    }
}
