/*
 * Provides the shared send path for commands that multicast a monitoring message on a given
 * channel. It wraps the data in a vendor-ID-tagged message and submits it for that channel. It
 * prints the submit result and traces the response through a static callback.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;
using SolteRen;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    abstract class MonitoringMessageCommand : PaneStack.NetworkService
    {
        protected MonitoringMessageCommand()
        { }

        protected void SendMonitoringMessage(ChannelType channel, byte[] data)
        {
            // A zero channel produces a warning, and the message is not sent.
            if (channel == 0)
            {
                Command.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} is invalid for monitoring messages; message not sent.", channel);
                return;
            }
            // The message carries only the vendor ID and the payload. The channel is supplied
            // separately to RequestSendMonitoringMessage.
            TxMessageRequest cmd = new TxMessageRequest(new TxMessage(Command.JalveVikId, new MessagePayload(data)));
            cmd.Callback = OnMonitoringMessageResponse;
            Command.StandardPrintResult("Request to send monitoring message on " + channel + " channel", Client.RequestSendMonitoringMessage(cmd, channel));
        }

        /// <summary>
        /// Traces only the error string, because a monitoring message has no single destination
        /// device.
        /// </summary>
        public static void OnMonitoringMessageResponse(TxMessageRequest request)
        {
            Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send monitoring message: " + request.ErrorString);
        }
    }
}
