/*
 * Implements RXMONitoring STOP, the counterpart of START. It requires a channel type and direction
 * and sends a MonitoringMessageRequest with false as its third argument. It logs acceptance or
 * rejection at once, and logs the response text through the request callback.
 */
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[Export(typeof(RxMonitoringCommand.SubCommand))]
	internal class StopMonitoringCommand : RxMonitoringCommand.SubCommand
	{
		public StopMonitoringCommand()
		{
		}

		public override CmdBase Cmd
		{
			get
			{
				string command = "STOP";
				string description = "Stop receiving inbound/outbound monitoring messages";
				CmdArgsDelegate acceptor = Execute;
				Argument[] layout = new Argument[]
				{
					ConMon.Command.MandatoryChannelTypeArg,
					ConMon.Command.MandatoryChannelDirectionArg
				};
				return new Cmd(command, description, acceptor, layout);
			}
		}

		private void Execute(UserArgumentValues args)
		{
			ChannelType channelType;
			ChannelDirection channelDirection;

			string messages;

			// Returns without sending if the type or the direction cannot be extracted.
			if (!ConMon.Command.ExtractChannelType(args, out channelType))
			{
				return;
			}

			if (!ConMon.Command.ExtractChannelDirection(args, out channelDirection))
			{
				return;
			}

			messages = channelDirection + " " + channelType + " monitoring messages";

			// Only this false argument and the wording of the log lines differ from START.
			MonitoringMessageRequest request = new MonitoringMessageRequest(channelType, channelDirection, false);
			request.Callback = response => ConMon.Command.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
				"Response to request to stop receiving " + messages + ": " + response.ErrorString);

			// The returned bool decides between the accepted and rejected lines. The response's
			// ErrorString is logged separately by the callback.
			if (Client.MessagingConfiguration.RequestReceiveMonitoringMessages(request))
			{
				ConMon.Command.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
					"Request to stop receiving " + messages + " accepted");
			}
			else
			{
				ConMon.Command.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"Request to stop receiving " + messages + " rejected.");
			}
		}
	}
}
