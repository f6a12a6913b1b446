using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Command to stop monitoring inbound/ outbound messages
    /// </summary>
    internal class StopMonitoringCommand : Command
    {
        public StopMonitoringCommand()
        {
        }

        /// <summary>
        /// Command component of this class
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // A new Cmd is built on each read of this property; both arguments are mandatory.
                return new Cmd("STOP", "Stop receiving inbound/outbound monitoring messages",
                    StopMonitoring,
                    MandatoryChannelTypeArg,
                    MandatoryChannelDirectionArg);
            }
        }

        /// <summary>
        /// Once command has been triggered, handler to create and publish
        /// a request to stop monitoring a specific message channel type
        /// </summary>
        /// <param name="argumentCollection">Parsed command-line arguments</param>
        private void StopMonitoring(UserArgumentValues argumentCollection)
        {
            ChannelType selChannelType;
            if (!ExtractChannelType(argumentCollection, out selChannelType))
            {
                // Stop if the channel type argument could not be read, so no request is built from
                // an unset value.
                return;
            }

            ChannelDirection selChannelDirection;
            if (!ExtractChannelDirection(argumentCollection, out selChannelDirection))
            {
                // Stop if the direction could not be read, for the same reason as the channel
                // type.
                return;
            }

            // Built once and shared by the response callback and the trace below, so both messages
            // name the same channel, e.g. "Inbound Audio monitoring messages".
            var description = selChannelDirection + " " + selChannelType + " monitoring messages";

            // The final false makes this a request to stop receiving; true would ask to receive
            // the same messages.
            var request = new MonitoringMessageRequest(selChannelType, selChannelDirection, false)
            {
                // Publishes the text response of the request to stop monitoring the specified message channel type
                Callback = response => Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Response to request to stop receiving " + description + ": " + response.ErrorString)
            };

            // The response arrives later through Callback, so the trace below can appear before
            // the response trace.
            DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Requested to stop receiving " + description);
        }
    }
}
