/*
 * Provides the GSUBscribe console command. It takes a mandatory channel type and asks the ConMon
 * client's global channel subscriber to subscribe globally to that channel. The request carries a
 * static callback that traces the result when a response arrives. The command itself only traces
 * that the request was sent.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;
using System.Diagnostics;
namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ToolbarInvokerSymbolSite : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        public ToolbarInvokerSymbolSite() :
            base()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("GSUBscribe",
                               "Globally subscribe to monitoring messages",
                               OnExecute,
                               MandatoryChannelTypeArg);
            }
        }

        private void OnExecute(UserArgumentValues args)
        {
            ChannelType channelType;
            // If the channel type argument can't be extracted, the command returns at once: no
            // request is sent and nothing is traced.
            if (!ExtractChannelType(args, out channelType))
            {
                return;
            }
            GlobalSubscriptionRequest request = new GlobalSubscriptionRequest(channelType) {Callback = DetachReference};
            DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalSubscribe(request);
            Trace.TraceEvent(TraceEventType.Information, 0, "Requested to globally-subscribe to " + channelType.ToString());
        }

        /// <summary>
        /// Invoked as the request's callback, this pairs the channel with the request's result text
        /// in one trace line.
        /// </summary>
        public static void DetachReference(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-subscribe to " + request.Channel.ToString() + ": " + request.ResultString);
        }
    }
}
