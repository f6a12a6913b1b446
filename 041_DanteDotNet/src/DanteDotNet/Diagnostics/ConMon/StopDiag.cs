/*
 * Provides the STOP command, which asks the client's messaging configuration to stop receiving
 * monitoring messages for one channel type and one direction. It mirrors START step for step and
 * differs only in the false flag on the request and in its trace texts. Failed argument parsing
 * ends the command quietly, and results appear only as trace events.
 */
namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;

    /// <summary>
    /// The stop diag.
    /// </summary>
    [Export(typeof(BuilderService.ConnectionSettings))]
    internal class StopDiag : BuilderService.ConnectionSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StopDiag"/> class.
        /// </summary>
        public StopDiag()
        {
        }

        /// <summary>
        /// Gets the cmd.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // The mandatory argument definitions are inherited and are the same as START's, so
                // both commands take identical input.
                return new Cmd(
                    "STOP",
                    "Stop receiving inbound/outbound monitoring messages",
                    this.StopReceiving,
                    MandatoryChannelTypeArg,
                    MandatoryChannelDirectionArg);
            }
        }

        /// <summary>
        /// The stop receiving monitoring messages on a channel.
        /// </summary>
        /// <param name="args">
        /// The user arguments.
        /// </param>
        private void StopReceiving(UserArgumentValues args)
        {
            ChannelType channelType;
            ChannelDirection channelDirection;
            // If either argument can't be extracted, the method returns before any request is
            // built. The type is checked first, then the direction.
            if (!ExtractChannelType(args, out channelType))
            {
                return;
            }

            if (!ExtractChannelDirection(args, out channelDirection))
            {
                return;
            }

            // The lambda captures this text, so the submission trace and the response trace name
            // the same channel. For example, type Broadcast gives "<direction> Broadcast
            // monitoring messages".
            var message = channelDirection + " " + channelType + " monitoring messages";
            // The false flag is the only difference from the start request. The same
            // RequestReceiveMonitoringMessages call handles both.
            var request = new MonitoringMessageRequest(channelType, channelDirection, false);
            // The callback is set before the request is submitted, so it is already attached when
            // a response arrives.
            request.Callback = response => Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Response to request to stop receiving " + message + ": " + response.ErrorString);
            // A true return means the request was accepted for processing. The actual outcome is
            // traced later from the callback's ErrorString.
            if (Client.MessagingConfiguration.RequestReceiveMonitoringMessages(request))
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Request to stop receiving " + message + " accepted");
            }
            else
            {
                Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Request to stop receiving " + message + " rejected.");
            }
        }
    }
}
