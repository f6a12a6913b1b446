/*
 * Implements a console command that takes a channel type, builds a global subscription request for
 * it and hands the request to the ConMon client's global channel subscriber. The request carries
 * OnSubscribeResponse as its callback, so the outcome is traced when the response arrives rather
 * than when the command returns.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	/// <summary>
	/// Command to globally subscribe to a ConMon channel.
	/// </summary>
	internal class GlobalSubscribeCommand : Command
	{
		#region Public overriding instance properties

		public override CmdBase Cmd => new Cmd("GSUBscribe", "Globally subscribe to monitoring messages",
		                                       arguments => Subscribe(arguments),
		                                       MandatoryChannelTypeArg);

		#endregion

		#region Private instance methods

		private void Subscribe(UserArgumentValues arguments)
		{
			// If no channel type can be extracted from the arguments, the command stops here and
			// no request is sent.
			if (!ExtractChannelType(arguments, out ChannelType type))
			{
				return;
			}

			GlobalSubscriptionRequest request = new GlobalSubscriptionRequest(type)
			                                    {
					                                    Callback = OnSubscribeResponse
			                                    };

			// The callback is set in the initializer above, before this call, so it is already
			// attached when the request is submitted.
			DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalSubscribe(request);

			Trace.TraceEvent(TraceEventType.Information, 0, "Requested to globally-subscribe to " + type);
		}

		#endregion

		#region Public static methods

		public static void OnSubscribeResponse(GlobalSubscriptionRequest request)
		{
			Trace.TraceEvent(TraceEventType.Information,
			                 0,
			                 "Response to request to global-subscribe to " + request.Channel + ": " + request.ResultString);
		}

		#endregion
	}
}
