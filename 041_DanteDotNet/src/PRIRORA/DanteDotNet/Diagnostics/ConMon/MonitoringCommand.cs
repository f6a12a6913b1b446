/*
 * Implements the START command for monitoring messages. StartMonitoring reads the mandatory
 * channel type and direction, builds a MonitoringMessageRequest with its flag set to true, and
 * submits it to the ConMon client's channel registrar. It traces the request right away and traces
 * the registrar's response later from the callback.
 */
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    internal class MonitoringCommand : Command
    {
        public override PRIRORA.CmdInterp.CmdBase Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("START",
                        "Start receiving inbound/outbound monitoring messages",
                        StartMonitoring,
                        MandatoryChannelTypeArg, MandatoryChannelDirectionArg);
            }
        }

        private void StartMonitoring(PRIRORA.CmdInterp.UserArgumentValues args)
        {
            // If either value cannot be extracted, the method returns before any request is built
            // or sent.
            if (!ExtractChannelType(args, out ChannelType type)) return;
            if (!ExtractChannelDirection(args, out ChannelDirection direction)) return;

            // This string is built once and captured by the callback. As a result, the request
            // trace and the response trace name the same direction and type.
            string requestString = direction + " " + type + " monitoring messages";

            MonitoringMessageRequest request = new MonitoringMessageRequest(type, direction, true)
            {
                Callback = (r) => 
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                    0,
                    $"Response to request to start receiving {requestString}: {r.ResultString}")
            };

            DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                    0,
                    $"Requested to start receiving {requestString}");
        }
    }
}
