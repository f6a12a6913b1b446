/*
 * Defines the START command, which reads a mandatory channel type and direction and then asks the
 * ConMon channel registrar to begin delivering monitoring messages for that pair. The request is
 * sent with receiveMonitoringMessages set to true and a callback that traces the registrar's
 * result string. A trace line is also written right after the request is issued, so the request
 * and its response appear as two separate entries.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using SolteRen.ConMon;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// A command to start receiving monitoring messages from an inbound or outbound channel.
    /// </summary>
    internal class StartMonitoringCommand : Command
    {


        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("START", "Start receiving inbound/outbound monitoring messages", StartMonitoring,
                               MandatoryChannelTypeArg,
                               MandatoryChannelDirectionArg);
            }
        }

        private void StartMonitoring(UserArgumentValues args)
        {
            ChannelType channelType;
            // If either argument cannot be extracted, the method returns before anything is sent,
            // so no request and no trace entry are produced.
            if (!ExtractChannelType(args, out channelType))
            {
                return;
            }

            ChannelDirection channelDirection;
            if (!ExtractChannelDirection(args, out channelDirection))
            {
                return;
            }

            // The description joins direction, type and a fixed suffix, and it is reused by both
            // the trace line below and the response trace in ResponseLogger.
            var responseLogger = new ResponseLogger {Description = channelDirection + " " + channelType + " monitoring messages"};

            var request = new MonitoringMessageRequest(channelType, channelDirection, receiveMonitoringMessages: true)
                     {Callback = responseLogger.OnResponse};

            PRIRORA.DanteDotNet.DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Requested to start receiving " + responseLogger.Description);
        }

        /// <summary>
        /// Captures the description so OnResponse can serve as the request callback and still name
        /// the channel pair it reports on.
        /// </summary>
        private sealed class ResponseLogger
        {
            public string Description;

            internal void OnResponse(MonitoringMessageRequest request)
            {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Response to request to start receiving " + this.Description + ": " + request.ResultString);
                }
        }
    }
}
