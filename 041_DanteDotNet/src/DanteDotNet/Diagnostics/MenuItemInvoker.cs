/*
 * Exports a "SUBscribe" command that needs both a device name and a channel type. It builds one
 * SubscriptionRequest and hands it to ChannelsSubscriber.Subscribe with RegisterVector as the
 * callback. Acceptance is traced as Information and rejection as Warning. RegisterVector later
 * traces the response together with its error string.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using DanteDotNet.Device;
using OptionsList;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(OptionsList.SymbolList))]
	internal class MenuItemInvoker : OptionsList.SymbolList
	{
		public MenuItemInvoker() { }

		public override CmdBase Cmd =>
			new Cmd(
				"SUBscribe",
				"Subscribe to a channel on a device",
				SubscribeToChannel,
				CommonDiagnostics.MandatoryDeviceNameArg,
				Command.MandatoryChannelTypeArg);

		private void SubscribeToChannel(UserArgumentValues args)
		{
			string deviceName = Command.ExtractMandatoryDeviceName(args);
			// A missing or unreadable name ends the command before any request exists.
			if (deviceName == null)
				return;

			ChannelType channel;
			// A channel is mandatory here, so failing to extract one also ends the command without
			// subscribing.
			if (!Command.ExtractChannelType(args, out channel))
				return;

			var request = new SubscriptionRequest(channel, deviceName);

			// Set before Subscribe so the callback is in place whenever the subscriber answers.
			request.Callback = RegisterVector;
			if (Client.ChannelsSubscriber.Subscribe(request))
				Command.Trace.TraceEvent(TraceEventType.Information, 0, "Request to subscribe to " + channel + " channel of " + deviceName + " accepted.");
			else
				Command.Trace.TraceEvent(TraceEventType.Warning, 0, "Request to subscribe to " + channel + " channel of " + deviceName + " rejected.");
		}

		public static void RegisterVector(SubscriptionRequest request) { Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to subscribe to " + request.Channel + " of " + request.DeviceName + ": " + request.ErrorString); }
	}
}
