/*
 * Implements the STOP command for monitoring messages and mirrors START. It reads the mandatory
 * channel type and direction and sends a MonitoringMessageRequest to the channel registrar. It
 * traces the request at once and traces the response through the callback.
 */
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    internal class UnMonitoringCommand : Command
    {
        public override PRIRORA.CmdInterp.CmdBase Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("STOP",
                        "Stop receiving inbound/outbound monitoring messages",
                        StopMonitoring,
                        MandatoryChannelTypeArg, MandatoryChannelDirectionArg);
            }
        }

        private void StopMonitoring(PRIRORA.CmdInterp.UserArgumentValues args)
        {
            // Returns early, sending nothing, when either argument cannot be extracted.
            if (!ExtractChannelType(args, out ChannelType type)) return;
            if (!ExtractChannelDirection(args, out ChannelDirection direction)) return;

            string requestString = direction + " " + type + " monitoring messages";

            // The false flag is the only difference from the START request. Both commands go
            // through RequestReceiveMonitoringMessages.
            MonitoringMessageRequest request = new MonitoringMessageRequest(type, direction, false)
            {
                Callback = (r) => 
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                    0,
                    $"Response to request to stop receiving {requestString}: {r.ResultString}")
            };

            DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                    0,
                    $"Requested to stop receiving {requestString}");
        }
    }
}
