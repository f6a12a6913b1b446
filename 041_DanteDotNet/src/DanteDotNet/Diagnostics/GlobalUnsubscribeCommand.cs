/*
 * Mirrors the global subscribe command: it parses a channel type, sends a global unsubscribe
 * request through the ConMon client's global channel subscriber, and traces the request. Through
 * the request's callback, it also traces the response's result string. Subscribe and unsubscribe
 * requests share the same GlobalSubscriptionRequest type; only the subscriber method and the
 * callback differ.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Command to globally unsubscribe from a ConMon channel.
    /// </summary>
    internal class GlobalUnsubscribeCommand : Command
    {
        #region Public overriding instance properties

        public override CmdBase Cmd => new Cmd("GUNSUBscribe", "Globally unsubscribe from monitoring messages",
                                               arguments => Unsubscribe(arguments),
                                               MandatoryChannelTypeArg);

        #endregion

        #region Private instance methods

        private void Unsubscribe(UserArgumentValues arguments)
		{
			// An argument that yields no channel type ends the command without contacting the
			// subscriber.
			if (!ExtractChannelType(arguments, out ChannelType type))
			{
				return;
			}

			GlobalSubscriptionRequest request = new GlobalSubscriptionRequest(type)
			                                    {
					                                    Callback = OnUnsubscribeResponse
			                                    };

			DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalUnsubscribe(request);

			Trace.TraceEvent(TraceEventType.Information, 0, "Requested to globally-unsubscribe from " + type);
		}

		#endregion

		#region Public static methods

		/// <summary>
		/// Set as the request's callback; it logs the channel and the result string carried by the
		/// request.
		/// </summary>
		public static void OnUnsubscribeResponse(GlobalSubscriptionRequest request)
		{
			Trace.TraceEvent(TraceEventType.Information,
			                 0,
			                 "Response to request to global-unsubscribe from "                             +
			                 request.Channel                                                               +
			                 ": " + request.ResultString);
		}
		#endregion
	}
}
