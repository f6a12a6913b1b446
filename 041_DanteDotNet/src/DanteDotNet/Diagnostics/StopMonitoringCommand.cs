/*
 * Implements the STOP command. It reads a mandatory channel type and direction, then sends the
 * ConMon channel registrar a monitoring request that asks to stop receiving matching messages,
 * tracing both the submission and the later response.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal class StopMonitoringCommand : Command {
		public StopMonitoringCommand() {}

		public override CmdBase Cmd =>
			new Cmd("STOP", "Stop receiving inbound/outbound monitoring messages", StopMonitoring,
				MandatoryChannelTypeArg, MandatoryChannelDirectionArg);

		private void StopMonitoring(UserArgumentValues args) {
			// Returns before any request is built if either argument fails to extract.
			if (!ExtractChannelType(args, out var type))
				return;

			if (!ExtractChannelDirection(args, out var direction))
				return;

			string description = direction + " " + type + " monitoring messages";

			// The final argument false turns the shared receive request into a stop request.
			MonitoringMessageRequest request =
				new MonitoringMessageRequest(type, direction,
					false) {
					Callback = r => Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						"Response to request to stop receiving " + description + ": " + r.ResultString)
				};

			DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);

			// This logs only the request; the callback logs its result.
			Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
				"Requested to stop receiving " + description);
		}
	}
}
