/*
 * Implements the START command, which takes a channel type and a direction and asks the ConMon
 * channel registrar to begin delivering matching monitoring messages. It logs the request at once
 * and the response when it arrives. If either argument fails to extract, the handler returns
 * without sending anything.
 */
using System.Diagnostics;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class ActivityDriveConverter : Command
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("START",
									  "Start receiving inbound/outbound monitoring messages",
									  BatchBuildGroup,
									  MandatoryChannelTypeArg,
									  MandatoryChannelDirectionArg);
			}
		}

		private void BatchBuildGroup(UserArgumentValues nameToken)
		{
			if (!ExtractChannelType(nameToken, out var channelType))
			{
				return;
			}

			if (!ExtractChannelDirection(nameToken, out var channelDirection))
			{
				return;
			}

			// various bits of our callback func need this
			string commandName = $"{channelDirection.ToString()} {channelType.ToString()} monitoring messages";

			// The third argument is true here and false in the STOP command. Both commands send
			// the same request type through the same registrar method.
			var directory = new MonitoringMessageRequest(channelType, channelDirection, true)
			{
				Callback = AddCommand
			};

			ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(directory);
			Trace.TraceEvent(TraceEventType.Information, 0, $"Requested to start receiving {commandName}");

			void AddCommand(MonitoringMessageRequest request)
			{
				Trace.TraceEvent(TraceEventType.Information,
								 0,
								 $"Response to request to start receiving {commandName}: {request.ResultString}");
			}
		}
	}
}
