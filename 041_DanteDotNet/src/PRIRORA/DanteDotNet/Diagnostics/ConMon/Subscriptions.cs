/*
 * Implements the Print command, which lists the client's configured ConMon channel subscriptions
 * with optional filters. Its arguments are an optional device name plus one single-letter switch
 * per channel type and per receive status, generated from the two switch tables. Several switches
 * of one kind match any of their values. The channel, status and device filters all must hold. The
 * result is handed to SubscriptionPrinter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using Cmd = PRIRORA.CmdInterp.Cmd;
using CmdBase = PRIRORA.CmdInterp.CmdBase;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	/// <summary>
	/// Command for viewing client subscriptions.
	/// </summary>
	[Export(typeof(XmlFileSettings.DriveInvoker))]
	internal sealed class Subscriptions : XmlFileSettings.DriveInvoker
	{
		/// <summary>
		/// The letters here and in rxStatusSwitches are all distinct, so each switch selects
		/// exactly one enum value within this command.
		/// </summary>
		private static readonly EnumSwitchArgumentsHelper<ChannelType> channelSwitches =
			new EnumSwitchArgumentsHelper<ChannelType>(new Dictionary<char, ChannelType>
			{
				{'k', ChannelType.Control},
				{'m', ChannelType.Monitoring},
				{'s', ChannelType.Service},
				{'c', ChannelType.Clock},
				{'l', ChannelType.ControlAdvWrite},
				{'b', ChannelType.Mic},
				{'v', ChannelType.MicAdvWrite},
				{'e', ChannelType.ClockAdvWrite},
				{'a', ChannelType.ArcInfo}
			});

		private const string kDeviceNameKey = "device";

		private static readonly EnumSwitchArgumentsHelper<RxStatus> rxStatusSwitches =
			new EnumSwitchArgumentsHelper<RxStatus>(new Dictionary<char, RxStatus>
			{
				{'o', RxStatus.TxBadNetAConnectionTimeout},
				{'i', RxStatus.TxBadNetBConnectionTimeout},
				{'t', RxStatus.TxConnectionTimeout},
				{'n', RxStatus.TxBadNetBInvalidAddress},
				{'z', RxStatus.NoSubscription},
				{'p', RxStatus.NoResponse},
				{'r', RxStatus.BadResponse},
				{'x', RxStatus.TxInvalidAddress},
				{'u', RxStatus.TxUnknown},
				{'d', RxStatus.TxSubscriptionError}
			});

		/// <summary>
		/// Yields the device argument first, then the channel switches, then the status switches.
		/// Each description is formatted from the enum value's name.
		/// </summary>
		private static IEnumerable<Argument> BuildArguments()
		{
			yield return new OptionalArgument(kDeviceNameKey, "Whole or partial device name to filter by.");

			foreach (Argument arg in channelSwitches.BuildArguments(c => string.Format("Filter by the {0} channel.", c)))
			{
				yield return arg;
			}

			foreach (Argument arg in rxStatusSwitches.BuildArguments(c => string.Format("Filter by the {0} receive status.", c)))
			{
				yield return arg;
			}
		}

		public override CmdBase Cmd
		{
			get
			{
				// A new argument array is built every time Cmd is read.
				return new Cmd("Print", "Print ConMon channel subscriptions; omit switches to print all subscribed channels.", PrintSubscriptions, BuildArguments().ToArray());
			}
		}

		private void PrintSubscriptions(UserArgumentValues args)
		{
			IEnumerable<ClientSubscription> subscriptions = Client.ConfiguredChannelSubscriptions.AllSubscriptions.AsEnumerable();

			ChannelType[] channels = channelSwitches.GetPresentEnumEntries(args);

			// With no channel switches present, no channel filter is added and every channel
			// passes.
			if (channels.Length > 0)
			{
				Console.WriteLine("Filtering by ConMon channel {0}.", channels.AsString());

				subscriptions = subscriptions.Where(cs => channels.Contains(cs.Channel));
			}

			RxStatus[] statuses = rxStatusSwitches.GetPresentEnumEntries(args);

			// Works the same way as the channel filter: several status switches match any of those
			// statuses.
			if (statuses.Length > 0)
			{
				Console.WriteLine("Filtering by rx status {0}.", statuses.AsString());
				subscriptions = subscriptions.Where(cs => statuses.Contains(cs.RxStatus));
			}

			string deviceName;

			if (args.GetValueForArgument(kDeviceNameKey, out deviceName))
			{
				Console.WriteLine("Filtering by device name {0}.", deviceName);

				// Lowering both sides makes the match case-insensitive and partial, so "amp"
				// matches a device named "StageAmp-2".
				string lowerDeviceName = deviceName.ToLower();

				Func<ClientSubscription, bool> filter = cs => cs.DeviceName.ToLower().Contains(lowerDeviceName);

				subscriptions = subscriptions.Where(filter);
			}

			// The Where clauses are deferred and run only here, once, when ToArray builds the
			// filtered list.
			SubscriptionPrinter.Print(subscriptions.ToArray());
		}
	}
}
