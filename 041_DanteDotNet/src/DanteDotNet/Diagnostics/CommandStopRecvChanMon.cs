/*
 * Defines the STOP monitoring command. It parses a mandatory channel type and direction, then
 * sends the registrar a monitoring request with its flag set to false. The request and, via the
 * callback, the response's ResultString are both logged to Trace.
 */
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;
using static PRIRORA.DanteDotNet.DanteAPI;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class CommandStopRecvChanMon : ConMon.Command
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd( 
                    "STOP", 
                    "Stop receiving inbound/outbound monitoring messages",
                    Execute, 
                    MandatoryChannelTypeArg,
                    MandatoryChannelDirectionArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            // A false return from either helper stops the command before anything is sent.
            if (!ExtractChannelType(args, out ChannelType channelType)) return;
            if (!ExtractChannelDirection(args, out ChannelDirection channelDirection)) return;

            var description = channelDirection.ToString() + " " + channelType.ToString() + " monitoring messages";
            var request = new MonitoringMessageRequest(channelType, channelDirection, false)
            {
                Callback = response => Trace.TraceEvent( TraceEventType.Information, 0, "Response to request to stop receiving " + description + ": " + response.ResultString )
            };
            ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages( request );

            // This trace records only that the request was issued, while the callback above
            // records the outcome separately.
            Trace.TraceEvent( TraceEventType.Information, 0, "Requested to stop receiving " + description );
        }
    }
}
