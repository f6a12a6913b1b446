/*
 * Defines the "START" command, which asks the ConMon channel registrar to begin delivering
 * monitoring messages for one channel type and direction. Both values come from the mandatory
 * arguments through ExtractChannelType and ExtractChannelDirection. If either extraction fails,
 * the command stops before any request is sent. The request is submitted with its flag set to
 * true, and both the submission and the later completion are traced.
 */
#region Using Directives
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.CmdInterp.OutputFormatting.StringRenditions;
using PRIRORA.UtilsLib;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using SolteRen;
using SolteRen.ConMon;
#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    class StartCommand : Command
    {
        public StartCommand()
        {
        }

        /// <summary>
        /// The two mandatory arguments are shared definitions, not declared in this class, so START
        /// and STOP parse input in the same way.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd
                    (
                    "START",
                    "Start receiving inbound/outbound monitoring messages",
                    StartMonitoring,
                    MandatoryChannelTypeArg, MandatoryChannelDirectionArg
                    );
            }
        }

        private void StartMonitoring(UserArgumentValues arguments)
        {
            // On a false return the command just returns, without printing anything itself.
            if ( !ExtractChannelType(arguments, out ChannelType channelType) )
            {
                return;
            }
            if ( !ExtractChannelDirection(arguments, out ChannelDirection channelDirection) )
            {
                return;
            }
            // Built once and captured by the local completion handler, so the request trace and
            // the response trace name the same messages.
            var displayString = $"{channelDirection.ToString()} {channelType.ToString()} monitoring messages";
            // The flag is true here; the matching STOP command sends the same request type with
            // false.
            var request = new MonitoringMessageRequest(channelType, channelDirection, true)
            {
                Callback = onRequestCompleted
            };
            DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);
            Trace.TraceEvent(TraceEventType.Information, 0, $"Requested to start receiving {displayString}");

            // A local function that closes over displayString. It runs when the registrar
            // completes the request and traces the request's ResultString.
            void onRequestCompleted(MonitoringMessageRequest completedRequest)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, $"Response to request to start receiving {displayString}: {completedRequest.ResultString}");
            }
            
        }
    }
}
