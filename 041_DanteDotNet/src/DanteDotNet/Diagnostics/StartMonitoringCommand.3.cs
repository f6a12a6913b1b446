/*
 * Defines the START subcommand, which asks the client to begin receiving monitoring messages for a
 * channel type and direction given on the command line. The callback checks both mandatory
 * arguments with the base-class extractors and stops early when either cannot be read. It then
 * builds a MonitoringMessageRequest with its enable flag set to true and submits it through the
 * client's messaging configuration, and the reply is traced later by the request's callback
 * lambda.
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
    /// A command to start receiving monitoring messages on a specified channel and 
    /// direction.
    /// </summary>
    internal class StartMonitoringCommand : ConMon.Command
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public StartMonitoringCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("START",
                                       "Start receiving inbound/outbound monitoring messages",
                                       StartMonitoring,
                                       MandatoryChannelTypeArg,
                                       MandatoryChannelDirectionArg);
            }
        }

        private void StartMonitoring(UserArgumentValues args)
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

            // This text is built once and captured by the callback lambda, so the immediate trace
            // and the later response trace name the same direction and channel.
            string messages = channelDirection + " " + channel + " monitoring messages";

            // Create the RequestReceiveMonitoringMessagesRequest.
            var request = new MonitoringMessageRequest(channel,
                                          channelDirection,
                                          true)
            {
                Callback = response => Trace.TraceEvent(TraceEventType.Information, 0,
                                 "Response to request to start receiving " + messages +
                                 ": " + response.ErrorString)
            };
            Client.MessagingConfiguration.RequestReceiveMonitoringMessages(request);
            // This trace only records that the request was submitted; whether it succeeded is
            // known only when the callback reports the response's error string.
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Requested to start receiving " + messages);
        }
    }
}
