/*
 * Defines the START monitoring command. It parses a mandatory channel type and direction, then
 * asks the ConMon client's channel registrar to begin sending matching monitoring messages. The
 * request and, via the callback, the response are both logged to Trace.
 */
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;
using static PRIRORA.DanteDotNet.DanteAPI;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class CommandStartRecvChanMon : ConMon.Command
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd( 
                    "START", 
                    "Start receiving inbound/outbound monitoring messages",
                    Execute, 
                    MandatoryChannelTypeArg,
                    MandatoryChannelDirectionArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            // If either helper returns false, the command ends before any request is built or
            // sent.
            if (!ExtractChannelType(args, out ChannelType channelType)) return;
            if (!ExtractChannelDirection(args, out ChannelDirection channelDirection)) return;

            var description = channelDirection.ToString() + " " + channelType.ToString() + " monitoring messages";
            // The true flag is the only difference from the STOP command, which sends the same
            // request through the same registrar method with false.
            var request = new MonitoringMessageRequest(channelType, channelDirection, true)
            {
                Callback = response => Trace.TraceEvent( TraceEventType.Information, 0, "Response to request to start receiving " + description + ": " + response.ResultString )
            };
            ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages( request );

            Trace.TraceEvent( TraceEventType.Information, 0, "Requested to start receiving " + description );
        }
    }
}
