/*
 * Defines the SUBscribe console command, which sends one subscription request for a channel type
 * on a named device. The handler extracts both mandatory arguments and stops quietly if either is
 * missing. It then builds a SubscriptionRequest with OnSubscribeResponse as its callback and
 * traces whether the channels subscriber accepted it. The callback traces the response's error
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
	/// Command to subscribe to the channel.
	/// </summary>
	[Export(typeof(SubscriptionsCommandLevel.SubscriptionCommand))]
	class SubscribeCommand : SubscriptionsCommandLevel.SubscriptionCommand
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("SUBscribe", "Subscribe to a channel on a device", Subscribe,
					CommonDiagnostics.MandatoryDeviceNameArg, Command.MandatoryChannelTypeArg);
			}
		}

		private void Subscribe(UserArgumentValues args)
		{
			string deviceName = Command.ExtractMandatoryDeviceName(args);

			// A null name means extraction failed, so no request is built or sent.
			if (deviceName == null)
			{
				return;
			}

		    ChannelType channelType;

		    if (!Command.ExtractChannelType(args, out channelType))
			{
			    return;
			}

		    var request = new SubscriptionRequest(channelType, deviceName) { Callback = OnSubscribeResponse };

		    // The boolean only picks the trace line; the response text comes through the callback
		    // instead.
		    if (Client.ChannelsSubscriber.Subscribe(request))
		    {
		        Command.Trace.TraceEvent(TraceEventType.Information, 0,
		            "Request to subscribe to " + channelType + " channel of " + deviceName + " accepted.");
		    }
		    else
		    {
		        Command.Trace.TraceEvent(TraceEventType.Warning, 0,
		            "Request to subscribe to " + channelType + " channel of " + deviceName + " rejected.");
		    }
		}

        /// <summary>
        /// Static and public so it can be assigned as the request's Callback; it reads Channel,
        /// DeviceName and ErrorString from the request passed in.
        /// </summary>
        public static void OnSubscribeResponse(SubscriptionRequest request)
        {
            Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to subscribe to " + request.Channel + " of " + request.DeviceName + ": " + request.ErrorString);
        }
	}
}
