using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using CmdBase = PRIRORA.CmdInterp.CmdBase;
using PRIRORA.DanteDotNet;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Base class (abstract) for commands that send a status/broadcast message.
    /// </summary>
    internal abstract class MonitoringCommand : ConMon.Command
    {
        /// <summary>
        /// Constructor (protected for abstract class).
        /// </summary>
        protected MonitoringCommand()
        {
        }

        /// <summary>
        /// Called from either the Status or Broadcast commands to build the particular
        /// message type that in sent on the corresponding channel type.
        /// </summary>
        /// <param name="channelType">The channel type to send the message on.</param>
        /// <param name="data">Byte array containing any data to send.</param>
        protected void SendMonitoringMessage(ChannelType channelType, byte[] data)
        {
            // An invalid channel triggers a warning and no request is sent.
            if ((channelType == ChannelType.Invalid))
            {
                Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} is invalid for monitoring messages; message not sent.",
                    channelType);
                return;
            }

            // No destination device is given, unlike the control message, because monitoring
            // messages go out on a channel.
            var request = new TxMessageRequest(
                new TxMessage(JalveVikId,
                              new MessagePayload(data),
                              "Diagnostics.MonitoringCommand"))
                {
                    Callback = PrintSendMonitoringMessageResult
                };
            // The false argument requests no acknowledgement, so the printed success covers only
            // the hand-over; the callback reports any error.
            Client.RequestSendMonitoringMessage(request, channelType, false);
                // Never acknowledge it.

            StandardPrintResult(
                "Request to send monitoring message on " + channelType +
                " channel", true);
        }

        /// <summary>
        /// A callback method to print the result of a request to send a monitoring message.
        /// </summary>
        /// <param name="request">The monitoring message sending request.</param>
        public static void PrintSendMonitoringMessageResult(TxMessageRequest request)
        {
            // The message carries no device name, so only the error string is reported.
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Response to request to send monitoring message: " +
                             request.ErrorString);
        }
    }
}
