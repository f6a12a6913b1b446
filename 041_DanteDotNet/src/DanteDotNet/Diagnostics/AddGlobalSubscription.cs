/*
 * Defines a console command that requests a global subscription to one ConMon channel type, with
 * no device named. Execute extracts the channel type, returns early if that fails, and hands the
 * global subscriber a request whose callback is OnResponse. The trace in Execute only records that
 * the request was sent. The reply is logged later by OnResponse with the request's error string.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;

    /// <summary>
    /// Requests that this Dante Domain Manager make a global subscription to a channel.
    /// </summary>
    internal class AddGlobalSubscription : Command
    {
        #region Operations

        public AddGlobalSubscription()
        {
        }

        #endregion

        #region Properties

        public override CmdBase Cmd => new Cmd(
            // Command name
            "GSUBscribe",
            // Command description
            "Globally subscribe to monitoring messages",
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

            var request = new GlobalSubscriptionRequest(channel)
            {
                Callback = OnResponse
            };

            // No result is checked here, so the following trace means the request was issued, not
            // that it succeeded.
            Client.GlobalSubscriber.GlobalSubscribe(request);

            Trace.TraceEvent(TraceEventType.Information, 0, "Requested to globally-subscribe to " + channel);
        }

        /// <summary>
        /// Runs when the global subscriber reports back; the channel and error string come from the
        /// returned request.
        /// </summary>
        public static void OnResponse(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-subscribe to " +
                request.Channel + ": " + request.ErrorString);
        }

        #endregion
    }
}
