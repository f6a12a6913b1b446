/*
 * Defines the "STOP" command, which mirrors START. It reads the mandatory channel type and
 * direction and returns early if either cannot be extracted. It then sends a
 * MonitoringMessageRequest with its flag set to false through the same
 * RequestReceiveMonitoringMessages call. Tracing covers the submission and, through the local
 * callback, the completion result.
 */
#region Using Directives
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.CmdInterp.OutputFormatting.StringRenditions;
using PRIRORA.UtilsLib;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using SolteRen;
using SolteRen.ConMon;
#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    class StopCommand : Command
    {
        public StopCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd
                    (
                    "STOP",
                    "Stop receiving inbound/outbound monitoring messages",
                    StopMonitoring,
                    MandatoryChannelTypeArg, MandatoryChannelDirectionArg
                    );
            }
        }

        /// <summary>
        /// A stop goes through the same registrar call as a start; only the boolean passed to the
        /// request differs.
        /// </summary>
        private void StopMonitoring(UserArgumentValues arguments)
        {
            // Each failed extraction ends the command silently, so no partial request is built.
            if ( !ExtractChannelType(arguments, out ChannelType channelType) )
            {
                return;
            }
            if ( !ExtractChannelDirection(arguments, out ChannelDirection channelDirection) )
            {
                return;
            }
            var displayString = $"{channelDirection.ToString()} {channelType.ToString()} monitoring messages";
            // Passing false is the only difference from the START request.
            var request = new MonitoringMessageRequest(channelType, channelDirection, false)
            {
                Callback = onRequestCompleted
            };
            DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(request);
            Trace.TraceEvent(TraceEventType.Information, 0, $"Requested to stop receiving {displayString}");

            // Captures displayString and traces ResultString once the registrar finishes the
            // request, which can be after this method has already returned.
            void onRequestCompleted(MonitoringMessageRequest completedRequest)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, $"Response to request to stop receiving {displayString}: {completedRequest.ResultString}");
            }

        }
    }
}
