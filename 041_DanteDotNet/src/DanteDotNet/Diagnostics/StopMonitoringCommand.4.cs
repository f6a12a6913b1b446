/*
 * Defines the STOP subcommand, the counterpart of START, which asks the client to stop receiving
 * monitoring messages for a given channel type and direction. It follows the same steps as START:
 * it validates both mandatory arguments through the base-class extractors and returns early if
 * either fails. It then submits a MonitoringMessageRequest with its enable flag set to false
 * through the same RequestReceiveMonitoringMessages call, and the response is traced later through
 * the callback.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command to stop receiving monitoring message on a channel and direction.
    /// </summary>
    internal class StopMonitoringCommand : ConMon.Command
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public StopMonitoringCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("STOP",
                                       "Stop receiving inbound/outbound monitoring messages",
                                       StopMonitoring,
                                       MandatoryChannelTypeArg,
                                       MandatoryChannelDirectionArg);
            }
        }

        private void StopMonitoring(UserArgumentValues args)
        {
            ChannelType channel;
            if (!ExtractChannelType(args, out channel))
            {
                return;
            }

            ChannelDirection channelDirection;
            if (!ExtractChannelDirection(args, out channelDirection))
            {
                return;
            }

            // This text is captured by the callback, so the later response trace names the same
            // direction and channel as the request trace.
            string messages = channelDirection + " " + channel + " monitoring messages";

            // Create the RequestReceiveMonitoringMessagesRequest.
            var request = new MonitoringMessageRequest(channel,
                                          channelDirection,
                                          false)
            {
                Callback = response => Trace.TraceEvent(TraceEventType.Information, 0,
                                 "Response to request to stop receiving " + messages +
                                 ": " + response.ErrorString)
            };
            Client.MessagingConfiguration.RequestReceiveMonitoringMessages(request);
            // Submission is logged at once, but the outcome arrives only through the callback
            // lambda.
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Requested to stop receiving " + messages);
        }
    }
}
