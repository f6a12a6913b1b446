/*
 * Defines the START command, which reads a channel type and direction from mandatory arguments and
 * sends a monitoring-message request with its flag set to true. A RequestState instance carries a
 * description from Execute to the response callback, so the later trace line can name what was
 * requested.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class StartMonitoringCommand : Command
    {
        public StartMonitoringCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("START", "Start receiving inbound/outbound monitoring messages", Execute, MandatoryChannelTypeArg, MandatoryChannelDirectionArg);
            }
        }

        private void Execute(UserArgumentValues values)
        {
            RequestState state = new RequestState();

            ChannelType channelType;

            // If either argument cannot be extracted, the method returns before any request is
            // sent or trace line is written.
            if (!ExtractChannelType(values, out channelType))
            {
                return;
            }

            ChannelDirection channelDirection;

            if (!ExtractChannelDirection(values, out channelDirection))
            {
                return;
            }

            // Set before the request is sent so the callback sees it; it joins the direction and
            // type names with a space.
            state.description = channelDirection + " " + channelType + " monitoring messages";

            MonitoringMessageRequest monitoringRquest =
                new MonitoringMessageRequest(channelType, channelDirection, true)
                {
                    Callback = state.OnResponse
                };

            Client.MessagingConfiguration.RequestReceiveMonitoringMessages(monitoringRquest);

            Trace.TraceEvent(TraceEventType.Information, 0, "Requested to start receiving " + state.description);
        }

        private sealed class RequestState
        {
            public string description;

            /// <summary>
            /// Logs the request's ErrorString together with the stored description.
            /// </summary>
            internal void OnResponse(MonitoringMessageRequest request)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to start receiving " + this.description + ": " + request.ErrorString);
            }
        }
    }
}
