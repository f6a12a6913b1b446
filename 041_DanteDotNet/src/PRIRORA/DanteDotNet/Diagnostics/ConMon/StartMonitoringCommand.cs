/*
 * Implements RXMONitoring START, which requires both a channel type and a direction. Execute
 * extracts them and builds a MonitoringMessageRequest with true as its third argument, where STOP
 * passes false. It logs whether the client accepted the request, and the request's callback logs
 * the response.
 */
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[Export(typeof(RxMonitoringCommand.SubCommand))]
	internal class StartMonitoringCommand : RxMonitoringCommand.SubCommand
	{
        public StartMonitoringCommand()
		{
		}

		public override CmdBase Cmd
		{
			get
			{
				string command = "START";
				string description = "Start receiving inbound/outbound monitoring messages";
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

            // If either extraction fails, the command ends without sending a request.
            if (!ConMon.Command.ExtractChannelType(args, out channelType))
			{
				return;
			}
			
			if (!ConMon.Command.ExtractChannelDirection(args, out channelDirection))
			{
				return;
			}

			// For example, type Broadcast with direction D gives "D Broadcast monitoring
			// messages". The same text is reused in all three log lines.
			messages = channelDirection + " " + channelType + " monitoring messages";

			MonitoringMessageRequest request = new MonitoringMessageRequest(channelType, channelDirection, true);
			// The lambda captures messages, so the response log names the same channel as the
			// request log.
			request.Callback = response => ConMon.Command.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
				"Response to request to start receiving " + messages + ": " + response.ErrorString);

			if (Client.MessagingConfiguration.RequestReceiveMonitoringMessages(request))
			{
				ConMon.Command.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
					"Request to start receiving " + messages + " accepted");
			}
			else
			{
				ConMon.Command.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"Request to start receiving " + messages + " rejected.");
			}
		}
	}
}
