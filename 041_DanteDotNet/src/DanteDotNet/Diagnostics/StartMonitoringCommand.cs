/*
 * Implements the START command. It reads a mandatory channel type and direction, then asks the
 * ConMon channel registrar to begin delivering the matching monitoring messages. Both the
 * submission and the later response are written to the trace.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal class StartMonitoringCommand : Command {
		public StartMonitoringCommand() {}

		public override CmdBase Cmd =>
			new Cmd("START", "Start receiving inbound/outbound monitoring messages", StartMonitoring,
				MandatoryChannelTypeArg, MandatoryChannelDirectionArg);

		private void StartMonitoring(UserArgumentValues args) {
			// Returns without sending any request if either the type or the direction cannot be
			// extracted.
			if (!ExtractChannelType(args, out var type))
				return;

			if (!ExtractChannelDirection(args, out var direction))
				return;

			string description = direction + " " + type + " monitoring messages";

			// The final argument true requests starting; StopMonitoringCommand sends the same
			// request type with false.
			MonitoringMessageRequest request =
				new MonitoringMessageRequest(type, direction,
					true) {
					Callback = r => Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						"Response to request to start receiving " + description + ": " + r.ResultString)
				};

			DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);

			// This traces only the submission; the response is traced separately by the callback.
			Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
				"Requested to start receiving " + description);
		}
	}
}
