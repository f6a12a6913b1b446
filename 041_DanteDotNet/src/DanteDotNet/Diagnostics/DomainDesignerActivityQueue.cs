/*
 * Defines the GSUBscribe console command, which asks the ConMon client to globally subscribe to
 * one channel type. It reads the mandatory channel-type argument, attaches the static
 * ConnectFunction callback to a new global subscription request, submits it to the client's global
 * channel subscriber and traces the request. ConnectFunction traces the channel and the result
 * string when the response is delivered.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class DomainDesignerActivityQueue : Command
    {
        public override CmdBase Cmd =>
            new Cmd("GSUBscribe",
                    "Globally subscribe to monitoring messages",
                    ExecuteSubscribe, MandatoryChannelTypeArg);

        private void ExecuteSubscribe(UserArgumentValues args)
        {
            if (!ExtractChannelType(args,
                out ChannelType channel)) {
                return;
            }

            var newRequest = new GlobalSubscriptionRequest(channel);
            newRequest.Callback = ConnectFunction;
            GlobalSubscriptionRequest request = newRequest;
            DanteAPI.ConMonClient.GlobalChannelSubscriber
                    .GlobalSubscribe(request);
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                      "Requested to globally-subscribe to " + channel.ToString());
        }

        public static void ConnectFunction(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Information, 0,
                "Response to request to global-subscribe to " + request.Channel.ToString() + ": " + request.ResultString);
        }
    }
}
