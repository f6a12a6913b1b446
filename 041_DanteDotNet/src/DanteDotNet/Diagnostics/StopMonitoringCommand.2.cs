/*
 * Defines the STOP command, which reads a mandatory channel type and direction and then sends the
 * ConMon channel registrar the same kind of request START sends, but with
 * receiveMonitoringMessages set to false. A trace line is written once the request is issued, and
 * a second one is written when the registrar calls back with its result string.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using SolteRen.ConMon;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// A command to stop monitoring messages being received from an inbound or outbound channel.
    /// </summary>
    internal class StopMonitoringCommand : Command
    {


        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("STOP", "Stop receiving inbound/outbound monitoring messages", StopMonitoring,
                               MandatoryChannelTypeArg,
                               MandatoryChannelDirectionArg);
            }
        }

        private void StopMonitoring(UserArgumentValues args)
        {
            ChannelType channelType;
            // A failed extraction of either argument ends the method early, so nothing is sent to
            // the registrar and nothing is traced.
            if (!ExtractChannelType(args, out channelType))
            {
                return;
            }

            ChannelDirection channelDirection;
            if (!ExtractChannelDirection(args, out channelDirection))
            {
                return;
            }

            // One description string serves both the immediate trace line and the later response
            // trace, keeping the two entries worded alike.
            var responseLogger = new ResponseLogger { Description = channelDirection + " " + channelType + " monitoring messages" };

            var request = new MonitoringMessageRequest(channelType, channelDirection, receiveMonitoringMessages: false)
            { Callback = responseLogger.OnResponse };

            PRIRORA.DanteDotNet.DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Requested to stop receiving " + responseLogger.Description);
        }

        /// <summary>
        /// Holds the description so its OnResponse method can be assigned as the callback and
        /// report which channel pair the result belongs to.
        /// </summary>
        private sealed class ResponseLogger
        {
            public string Description;

            internal void OnResponse(MonitoringMessageRequest request)
            {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Response to request to stop receiving " + this.Description + ": " + request.ResultString);
                }
        }
    }
}
