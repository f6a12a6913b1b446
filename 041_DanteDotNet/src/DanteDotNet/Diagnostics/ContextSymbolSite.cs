/*
 * Provides the GUNSUBscribe console command. It takes a mandatory channel type and asks the ConMon
 * client's global channel subscriber to drop the global subscription for that channel. The request
 * carries a static callback that traces the result when a response arrives. The command itself
 * only traces that the request was sent.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;
using System.Diagnostics;
namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ContextSymbolSite : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        public ContextSymbolSite() :
            base()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("GUNSUBscribe",
                               "Globally unsubscribe from monitoring messages",
                               OnExecute,
                               MandatoryChannelTypeArg);
            }
        }

        private void OnExecute(UserArgumentValues args)
        {
            ChannelType channelType;
            // If the channel type argument can't be extracted, the command stops here: no request
            // is sent and no trace is written.
            if (!ExtractChannelType(args, out channelType))
            {
                return;
            }
            GlobalSubscriptionRequest request = new GlobalSubscriptionRequest(channelType) {Callback = CloneForm};
            DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalUnsubscribe(request);
            Trace.TraceEvent(TraceEventType.Information, 0, "Requested to globally-unsubscribe from " + channelType.ToString());
        }

        /// <summary>
        /// Runs as the request's callback and reports the channel together with the request's
        /// result text.
        /// </summary>
        public static void CloneForm(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-unsubscribe from " + request.Channel.ToString() + ": " + request.ResultString);
        }
    }
}
