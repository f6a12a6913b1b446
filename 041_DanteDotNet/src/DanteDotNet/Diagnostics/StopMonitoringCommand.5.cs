/*
 * Defines the STOP command, which mirrors START but sends the monitoring-message request with its
 * flag set to false, through the same RequestReceiveMonitoringMessages call. Channel type and
 * direction come from mandatory arguments, and a RequestState object holds a description for the
 * response callback to trace.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class StopMonitoringCommand : Command
    {
        public StopMonitoringCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("STOP", "Stop receiving inbound/outbound monitoring messages", Execute, MandatoryChannelTypeArg, MandatoryChannelDirectionArg);
            }
        }

        private void Execute(UserArgumentValues values)
        {
            RequestState state = new RequestState();

            ChannelType channelType;

            // A failed extraction of either argument ends the command with no request sent.
            if (!ExtractChannelType(values, out channelType))
            {
                return;
            }

            ChannelDirection channelDirection;

            if (!ExtractChannelDirection(values, out channelDirection))
            {
                return;
            }

            // Assigned before the request goes out, so the callback's trace line includes the
            // direction and type names.
            state.description = channelDirection + " " + channelType + " monitoring messages";

            MonitoringMessageRequest monitoringRquest =
                new MonitoringMessageRequest(channelType, channelDirection, false)
                {
                    Callback = state.OnResponse
                };

            Client.MessagingConfiguration.RequestReceiveMonitoringMessages(monitoringRquest);

            Trace.TraceEvent(TraceEventType.Information, 0, "Requested to stop receiving " + state.description);
        }
        private sealed class RequestState
        {
            public string description;

            /// <summary>
            /// Traces the response by pairing the stored description with request.ErrorString.
            /// </summary>
            internal void OnResponse(MonitoringMessageRequest request)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to stop receiving " + this.description + ": " + request.ErrorString);
            }
        }
    }
}
