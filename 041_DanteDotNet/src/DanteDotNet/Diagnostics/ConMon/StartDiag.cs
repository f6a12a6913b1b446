/*
 * Provides the START command, which asks the client's messaging configuration to begin receiving
 * monitoring messages for one channel type and one direction. Both arguments are mandatory and are
 * parsed through inherited Extract helpers. The outcome is reported only through trace events:
 * once when the request is submitted, and again from the response callback.
 */
namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;

    /// <summary>
    /// The start diag.
    /// </summary>
    [Export(typeof(BuilderService.ConnectionSettings))]
    internal class StartDiag : BuilderService.ConnectionSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartDiag"/> class.
        /// </summary>
        public StartDiag()
        {
        }

        /// <summary>
        /// Gets the cmd.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // Both argument definitions come from the base class, so STOP uses the same ones.
                return new Cmd(
                    "START",
                    "Start receiving inbound/outbound monitoring messages",
                    this.StartReceiving,
                    MandatoryChannelTypeArg,
                    MandatoryChannelDirectionArg);
            }
        }

        /// <summary>
        /// The start receiving monitoring messages on a channel.
        /// </summary>
        /// <param name="args">
        /// The user arguments.
        /// </param>
        private void StartReceiving(UserArgumentValues args)
        {
            ChannelType channelType;
            ChannelDirection channelDirection;
            // Each Extract call returns false when its argument can't be used, and the command
            // then ends without sending a request. The direction is read only after the type has
            // succeeded.
            if (!ExtractChannelType(args, out channelType))
            {
                return;
            }

            if (!ExtractChannelDirection(args, out channelDirection))
            {
                return;
            }

            // The lambda below captures this text too. For example, type Broadcast gives
            // "<direction> Broadcast monitoring messages".
            var message = channelDirection + " " + channelType + " monitoring messages";
            // The final true marks this as a start request. StopDiag builds the same request with
            // false.
            var request = new MonitoringMessageRequest(channelType, channelDirection, true);
            // The callback is attached before submission, so it is in place for whatever response
            // the request receives.
            request.Callback = response => Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Response to request to start receiving " + message + ": " + response.ErrorString);
            // A true return only means the request was accepted. The later result arrives through
            // the callback's ErrorString.
            if (Client.MessagingConfiguration.RequestReceiveMonitoringMessages(request))
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Request to start receiving " + message + " accepted");
            }
            else
            {
                Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Request to start receiving " + message + " rejected.");
            }
        }
    }
}
