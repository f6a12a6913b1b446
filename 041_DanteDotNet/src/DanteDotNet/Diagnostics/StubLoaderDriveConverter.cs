/*
 * Implements the STOP command, the counterpart of START. It extracts a channel type and a
 * direction and sends a MonitoringMessageRequest with its flag set to false through the ConMon
 * channel registrar. It logs the request at once and the response later.
 */
using System.Diagnostics;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class StubLoaderDriveConverter : Command
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("STOP",
									  "Stop receiving inbound/outbound monitoring messages",
									  SaveStub,
									  MandatoryChannelTypeArg,
									  MandatoryChannelDirectionArg);
			}
		}

		private void SaveStub(UserArgumentValues nameToken)
		{
			// If either extraction fails, the command ends before any request is made.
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

			var directory = new MonitoringMessageRequest(channelType, channelDirection, false)
			{
				Callback = AddCommand
			};

			ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(directory);
			Trace.TraceEvent(TraceEventType.Information, 0, $"Requested to stop receiving {commandName}");

			// Runs when the response arrives and reports ResultString under the same description
			// used in the request log.
			void AddCommand(MonitoringMessageRequest request)
			{
				Trace.TraceEvent(TraceEventType.Information,
								 0,
								 $"Response to request to stop receiving {commandName}: {request.ResultString}");
			}
		}
	}
}
