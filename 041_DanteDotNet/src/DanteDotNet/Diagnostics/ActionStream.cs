/*
 * Registers an exported "UNSUBscribe" command that takes a mandatory device name and an optional
 * channel type. Given a channel, it sends one unsubscribe request for that device. Otherwise it
 * sends one request per configured subscription whose device name equals the given name. Each
 * request goes to the ChannelsSubscriber with ConnectControl as its callback. Acceptance or
 * rejection is traced at once, and ConnectControl traces the later response with its error string.
 */
using DanteDotNet.Device;
using SolteRen.ConMon;
using OptionsList;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(OptionsList.SymbolList))]
	internal class ActionStream : OptionsList.SymbolList
	{
		public ActionStream() { }

		public override CmdBase Cmd =>
			new Cmd(
				"UNSUBscribe",
				"Unsubscribe from a device",
				UnsubscribeFromDevice,
				CommonDiagnostics.MandatoryDeviceNameArg,
				Command.OptionalChannelTypeArg);

		private void UnsubscribeFromDevice(UserArgumentValues args)
		{
			var matcher = new DeviceNameMatcher();
			matcher.DeviceName = Command.ExtractMandatoryDeviceName(args);
			// A null name means the argument could not be read, so the command ends without
			// sending any request.
			if (matcher.DeviceName == null)
				return;

			ChannelType channel;
			if (Command.ExtractChannelType(args, out channel))
				Unsubscribe(channel, matcher.DeviceName);
			else
				foreach (ClientSubscription subscription in Client.ConfiguredChannelSubscriptions.AllSubscriptions.Where(matcher.Matches))
					Unsubscribe(subscription.Channel, matcher.DeviceName);
		}

		private void Unsubscribe(SolteRen.ConMon.ChannelType channel, string deviceName)
		{
			var request = new SubscriptionRequest(channel, deviceName);
			// The callback is attached before the request is handed over, so the subscriber's
			// later answer can be reported apart from the accept/reject trace below.
			request.Callback = ConnectControl;
			if (Client.ChannelsSubscriber.Unsubscribe(request))
				Command.Trace.TraceEvent(TraceEventType.Information, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName + " accepted.");
			else
				Command.Trace.TraceEvent(TraceEventType.Error, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName + " rejected.");
		}

		public static void ConnectControl(SubscriptionRequest request) { Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to unsubscribe from " + request.Channel + " of " + request.DeviceName + ": " + request.ErrorString); }

		private sealed class DeviceNameMatcher
		{
			public string DeviceName;
			/// <summary>
			/// Uses plain string equality, which is ordinal and case-sensitive, so "Amp1" does not
			/// match "amp1".
			/// </summary>
			public bool Matches(ClientSubscription subscription) { return subscription.DeviceName == this.DeviceName; }
		}
	}
}
