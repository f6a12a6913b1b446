/*
 * Defines the GSUBscribe console command, which reads a required channel type, hands a global
 * subscription request for it to the ConMon client's global channel subscriber, and traces both
 * the request and, through a callback, the reported result.
 */
#region Using Directives

using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class GlobalSubscribeCommand : Command
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("GSUBscribe", "Globally subscribe to monitoring messages",
                               ExecuteGlobalSubscribe, MandatoryChannelTypeArg);
            }
        }

        /// <summary>
        /// When ExtractChannelType fails, no request is made and nothing is traced. The callback is
        /// attached in the initializer before GlobalSubscribe is called, so the request already
        /// carries it when handed over; the "Requested" trace is written once GlobalSubscribe
        /// returns.
        /// </summary>
        private void ExecuteGlobalSubscribe(PRIRORA.CmdInterp.UserArgumentValues values)
        {
            ChannelType channelType;
            if (!ExtractChannelType(values, out channelType))
            {
                return;
            }

            GlobalSubscriptionRequest request = new GlobalSubscriptionRequest(channelType)
                                           {
                                               Callback = GlobalSubscribeCallback
                                           };
            DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalSubscribe(request);
            Trace.TraceEvent(TraceEventType.Information, 0, "Requested to globally-subscribe to " + channelType);
        }

        /// <summary>
        /// Reports the outcome from the request object itself, using its Channel and ResultString.
        /// </summary>
        public static void GlobalSubscribeCallback(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Response to request to global-subscribe to " + request.Channel + ": " +
                             request.ResultString);
        }
    }
}
