/*
 * Defines two console commands that ask the client's global subscriber to start or stop global
 * subscription to one channel type. Both take only the mandatory channel type, with no device
 * name. They stop quietly if it cannot be extracted and build a GlobalSubscriptionRequest with a
 * static response callback. They then call GlobalSubscribe or GlobalUnsubscribe and trace whether
 * the request was accepted or rejected. The callbacks trace the channel and the request's error
 * string.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using Cmd = PRIRORA.CmdInterp.Cmd;
using CmdBase = PRIRORA.CmdInterp.CmdBase;
using UserArgumentValues = PRIRORA.CmdInterp.UserArgumentValues;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	/// <summary>
	/// Command to globally subscribe to the channel.
	/// </summary>
	[Export(typeof(SubscriptionsCommandLevel.SubscriptionCommand))]
	class GlobalSubscribeCommand : SubscriptionsCommandLevel.SubscriptionCommand
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("GSUBscribe", "Globally subscribe to monitoring messages", GlobalSubscribe,
					Command.MandatoryChannelTypeArg);
			}
		}

		private void GlobalSubscribe(UserArgumentValues args)
		{
			ChannelType channelType;

		    // A false return means no usable channel type was given, so no request is sent.
		    if (!Command.ExtractChannelType(args, out channelType))
			{
			    return;
			}

		    var request = new GlobalSubscriptionRequest(channelType) { Callback = OnGlobalSubscribeResponse };

		    // The returned boolean only decides which trace line is written; the response itself
		    // is reported by the callback.
		    if (Client.GlobalSubscriber.GlobalSubscribe(request))
		    {
		        Command.Trace.TraceEvent(TraceEventType.Information, 0,
		            "Request to globally-subscribe to " + channelType + " accepted.");
		    }
		    else
		    {
		        Command.Trace.TraceEvent(TraceEventType.Warning, 0,
		            "Request to globally-subscribe to " + channelType + " rejected.");
		    }
		}

		/// <summary>
		/// Static so it can be assigned as the request's Callback; it reads only Channel and
		/// ErrorString.
		/// </summary>
		public static void OnGlobalSubscribeResponse(GlobalSubscriptionRequest request)
		{
			Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-subscribe to " + request.Channel + ": " + request.ErrorString);
		}
	}

	/// <summary>
	/// Command to globally unsubscribe from the channel.
	/// </summary>
	[Export(typeof(SubscriptionsCommandLevel.SubscriptionCommand))]
	class GlobalUnsubscribeCommand : SubscriptionsCommandLevel.SubscriptionCommand
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("GUNSUBscribe", "Globally unsubscribe from monitoring messages", GlobalUnsubscribe,
					Command.MandatoryChannelTypeArg);
			}
		}

		private void GlobalUnsubscribe(UserArgumentValues args)
		{
			ChannelType channelType;

		    // Same guard as the subscribe command: without a channel type nothing is sent.
		    if (!Command.ExtractChannelType(args, out channelType))
			{
			    return;
			}

		    var request = new GlobalSubscriptionRequest(channelType) { Callback = OnGlobalUnsubscribeResponse };

		    if (Client.GlobalSubscriber.GlobalUnsubscribe(request))
		    {
		        Command.Trace.TraceEvent(TraceEventType.Information, 0,
		            "Request to globally-unsubscribe from " + channelType + " accepted");
		    }
		    else
		    {
		        // A rejected unsubscribe is traced at Error level, while a rejected global
		        // subscribe is traced as a Warning.
		        Command.Trace.TraceEvent(TraceEventType.Error, 0,
		            "Request to globally-unsubscribe from " + channelType + " rejected.");
		    }
		}

        /// <summary>
        /// Traces the unsubscribe response using the channel and error string carried on the
        /// request.
        /// </summary>
        public static void OnGlobalUnsubscribeResponse(GlobalSubscriptionRequest request)
        {
            Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-unsubscribe from " + request.Channel + ": " + request.ErrorString);
        }
	}
}
