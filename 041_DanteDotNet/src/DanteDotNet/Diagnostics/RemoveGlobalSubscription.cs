/*
 * Defines a console command that asks the global subscriber to cancel a global subscription to one
 * ConMon channel type. Execute extracts the channel type and returns early if that fails.
 * Otherwise it sends an unsubscribe request carrying OnResponse as its callback and traces that
 * the request was sent. The outcome, including any error string, is logged later by OnResponse.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;

    /// <summary>
    /// Requests that this Dante Domain Manager cancel its global subscription to a
    /// channel.
    /// </summary>
    internal class RemoveGlobalSubscription : Command
    {
        #region Operations

        public RemoveGlobalSubscription()
        {
        }

        #endregion

        #region Properties

        public override CmdBase Cmd => new Cmd(
            // Command name
            "GUNSUBscribe",
            // Command description
            "Globally unsubscribe from monitoring messages",
            // Command execution delegate
            Execute,
            // Command arguments
            MandatoryChannelTypeArg
        );

        #endregion

        #region Privates

        private void Execute(UserArgumentValues args)
        {
            if (!ExtractChannelType(args, out ChannelType channel))
            {
                return;
            }

            // This uses the same request type as the global subscribe command; only the
            // GlobalSubscriber method called differs.
            var request = new GlobalSubscriptionRequest(channel) { Callback = OnResponse };

            // Nothing is returned to check, so the trace below records only that the request was
            // issued.
            Client.GlobalSubscriber.GlobalUnsubscribe(request);

            Trace.TraceEvent(TraceEventType.Information, 0, "Requested to globally-unsubscribe from " + channel);
        }

        /// <summary>
        /// Logs the channel and error string carried by the request when the subscriber reports the
        /// result.
        /// </summary>
        public static void OnResponse(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-unsubscribe from " +
                request.Channel + ": " + request.ErrorString);
        }

        #endregion
    }
}
