/*
 * Defines the GUNSUBscribe console command, which asks the ConMon client to globally unsubscribe
 * from one channel type. It reads the mandatory channel-type argument, builds a global
 * subscription request whose callback is the static UpdateServer, passes it to the client's global
 * channel subscriber and traces that the request went out. UpdateServer later traces the channel
 * together with the request's result string.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class AspectCollectionActivityQueue : Command
    {
        public override CmdBase Cmd =>
            new Cmd(
                "GUNSUBscribe",
                "Globally unsubscribe from monitoring messages",
                ExecuteUnsubscribe, MandatoryChannelTypeArg);

        private void ExecuteUnsubscribe(UserArgumentValues args)
        {
            // Nothing is sent when the channel argument cannot be extracted.
            if (!ExtractChannelType(args, out ChannelType channel)) {
                return;
            }

            var newRequest = new GlobalSubscriptionRequest(channel);
            // The callback is attached before the request is submitted, so the response is routed
            // to UpdateServer.
            newRequest.Callback = UpdateServer;
            GlobalSubscriptionRequest request = newRequest;
            DanteAPI.ConMonClient.GlobalChannelSubscriber
                    .GlobalUnsubscribe(request);
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                      "Requested to globally-unsubscribe from " +
                                      channel.ToString());
        }

        public static void UpdateServer(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Information, 0,
                "Response to request to global-unsubscribe from " +
                request.Channel.ToString() + ": " +
                request.ResultString);
        }
    }
}
