/*
 * Defines the GUNSUBscribe console command, the counterpart of global subscribe: it reads a
 * required channel type, hands a global unsubscription request to the ConMon client's global
 * channel subscriber, and traces the request and, through a callback, the reported result.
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
    internal class GlobalUnsubscribeCommand : Command
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("GUNSUBscribe", "Globally unsubscribe from monitoring messages",
                               ExecuteGlobalUnsubscribe, MandatoryChannelTypeArg);
            }
        }

        /// <summary>
        /// A failed ExtractChannelType ends the command with no request and no trace. The callback
        /// is set in the object initializer before GlobalUnsubscribe receives the request; the
        /// "Requested" trace follows only after that call returns.
        /// </summary>
        private void ExecuteGlobalUnsubscribe(PRIRORA.CmdInterp.UserArgumentValues values)
        {
            ChannelType channelType;
            if (!ExtractChannelType(values, out channelType))
            {
                return;
            }

            GlobalSubscriptionRequest request = new GlobalSubscriptionRequest(channelType)
                                           {
                                               Callback = GlobalUnsubscribeCallback
                                           };
            DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalUnsubscribe(request);
            Trace.TraceEvent(TraceEventType.Information, 0, "Requested to globally-unsubscribe from " + channelType);
        }

        /// <summary>
        /// Builds its trace line from the request's own Channel and ResultString.
        /// </summary>
        public static void GlobalUnsubscribeCallback(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "Response to request to global-unsubscribe from " + request.Channel + ": " +
                             request.ResultString);
        }
    }
}
