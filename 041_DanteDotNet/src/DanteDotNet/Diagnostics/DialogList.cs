/*
 * Implements the GSUBscribe console command: it reads a mandatory channel type, sends a global
 * subscription request for it through the ConMon client, and traces that the request was made. The
 * response arrives later through FormatTextFile, which traces the channel and the request's error
 * string.
 */
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class DialogList : Command
    {
        public DialogList()
        {
        }

        public override CmdBase Cmd => new Cmd("GSUBscribe",
            "Globally subscribe to monitoring messages",
            Execute, MandatoryChannelTypeArg);

        private void Execute(
            UserArgumentValues args)
        {
            ChannelType channelType;
            // Stops without sending anything when the channel type argument can't be extracted.
            if (!ExtractChannelType(args, out channelType)) return;
            var request = new GlobalSubscriptionRequest(channelType)
                { Callback = FormatTextFile };
            DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalSubscribe(request);
            Trace.TraceEvent(TraceEventType.Information, 0,
                "Requested to globally-subscribe to " + channelType);
        }

        public static void FormatTextFile(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                "Response to request to global-subscribe to " + request.Channel + ": " +
                request.ErrorString);
        }
    }
}
