/*
 * Implements the GUNSUBscribe console command: it reads a mandatory channel type, sends a global
 * unsubscription request for it through the ConMon client, and traces that the request was made.
 * The response arrives later through OrderFunction, which traces the channel and the request's
 * error string.
 */
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class RegistryFactory : Command
    {
        public RegistryFactory()
        {
        }

        public override CmdBase Cmd => new Cmd("GUNSUBscribe",
            "Globally unsubscribe from monitoring messages",
            Execute, MandatoryChannelTypeArg);

        private void Execute(UserArgumentValues
            args)
        {
            ChannelType channelType;
            // Returns early, sending no request, when no channel type can be extracted from the
            // arguments.
            if (!ExtractChannelType(args, out channelType)) return;
            var request = new GlobalSubscriptionRequest(channelType)
                { Callback = OrderFunction };
            DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalUnsubscribe(request);
            Trace.TraceEvent(TraceEventType.Information, 0,
                "Requested to globally-unsubscribe from " + channelType);
        }

        public static void OrderFunction(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                "Response to request to global-unsubscribe from " + request.Channel + ": " +
                request.ErrorString);
        }
    }
}
