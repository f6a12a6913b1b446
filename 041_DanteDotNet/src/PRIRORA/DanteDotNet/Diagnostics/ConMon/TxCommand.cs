/*
 * Base for SEND subcommands. SendMonitoringMessage wraps the bytes in a payload tagged with
 * JalveVikId and attaches HandleResponse as the callback. It then prints the client's immediate
 * result through StandardPrintResult.
 */
using System.Diagnostics;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	internal abstract class TxCommand : TxSendCommand.SubCommand
	{
		protected void SendMonitoringMessage(ChannelType channelType, byte[] bytes)
		{
			// An invalid type triggers a warning, and nothing is sent.
			if (channelType == ChannelType.None)
			{
				ConMon.Command.Trace.TraceEvent(TraceEventType.Warning, 0,
					"{0} is invalid for monitoring messages; message not sent.", channelType);
				return;
			}

			TxMessageRequest request = new TxMessageRequest(new TxMessage(ConMon.Command.JalveVikId, new MessagePayload(bytes)));
			request.Callback = HandleResponse;

			// The label passed here prefixes the printed result, for example "Request to send
			// monitoring message on Broadcast channel".
			StandardPrintResult("Request to send monitoring message on " + channelType + " channel",
				Client.RequestSendMonitoringMessage(request, channelType));
		}

		public static void HandleResponse(TxMessageRequest request)
		{
			ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send monitoring message: " +
				request.ErrorString);
		}
	}
}
