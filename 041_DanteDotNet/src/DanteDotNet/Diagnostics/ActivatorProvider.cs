/*
 * Exports a "Print" command that lists ConMon channel subscriptions, optionally narrowed by
 * single-letter channel and receive-status switches and by a device-name value. PrintSubscriptions
 * reads the switches through two static helpers that map letters to enum values. It announces each
 * active filter on the console and chains Where clauses onto a deferred sequence. That sequence is
 * evaluated once and passed to NodeFactory.BuildImage. Filters combine as AND, and a group with no
 * switches given applies no restriction. The command's argument list comes from enumerating a
 * PaneHelper.
 */
using DanteDotNet.Device;
using SolteRen.ConMon;
using OptionsList;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(OptionsList.SymbolList))]
	internal sealed partial class ActivatorProvider : OptionsList.SymbolList
	{
		/// <summary>
		/// Argument name under which the device-name substring is looked up in the user's values.
		/// </summary>
		private const string outputCache = "device";
		/// <summary>
		/// Each key is a switch letter; GetPresentEnumEntries returns the channels whose letters
		/// were given, so "-m -s" yields Monitoring and Status.
		/// </summary>
		private static readonly EnumSwitchArgumentsHelper<ChannelType> lineList
			= new EnumSwitchArgumentsHelper<ChannelType>(
				new Dictionary<char, ChannelType> { { 'k', ChannelType.KeepAlive }, { 'm', ChannelType.Monitoring }, { 's', ChannelType.Status }, { 'c', ChannelType.Control }, { 'l', ChannelType.Local }, { 'b', ChannelType.Broadcast }, { 'v', ChannelType.VendorBroadcast }, { 'e', ChannelType.Metering }, { 'a', ChannelType.Serial }});
		/// <summary>
		/// The same letter-to-value scheme for receive statuses; for example 't' selects Timeout
		/// and 'o' selects Ok.
		/// </summary>
		private static readonly EnumSwitchArgumentsHelper<RxStatus> childOutput
			= new EnumSwitchArgumentsHelper<RxStatus>(
				new Dictionary<char, RxStatus> { { 'o', RxStatus.Ok }, { 'i', RxStatus.HeartbeatMissed }, { 't', RxStatus.Timeout }, { 'n', RxStatus.FlowLost }, { 'z', RxStatus.Unknown }, { 'p', RxStatus.Unstable }, { 'r', RxStatus.DataLost }, { 'x', RxStatus.Reserved }, { 'u', RxStatus.UnknownMulticast }, { 'd', RxStatus.UnknownUnicast }});
		private static Func<SolteRen.ConMon.ChannelType, string> lastAddress;
		private static Func<SolteRen.ConMon.RxStatus, string> currentSyncObject;

		public ActivatorProvider()
		{ }

		/// <summary>
		/// State -2 marks a fresh enumerable, which lets the first GetEnumerator call on this
		/// thread reuse the same object as its enumerator.
		/// </summary>
		private static IEnumerable<Argument> GetArguments() { return new PaneHelper(-2); }

		public override CmdBase Cmd =>
			new Cmd(
				"Print",
				"Print ConMon channel subscriptions; omit switches to print all subscribed channels.",
				PrintSubscriptions,
				GetArguments().ToArray());

		private void PrintSubscriptions(UserArgumentValues args)
		{
			// AsEnumerable keeps the query deferred, so the Where filters below stack up and run
			// only at ToArray.
			var subscriptions = Client.ConfiguredChannelSubscriptions.AllSubscriptions.AsEnumerable();
			var filter = new SubscriptionFilter();

			filter.Channels = lineList.GetPresentEnumEntries(args);

			// An empty array means no channel switch was given; skipping the filter keeps every
			// channel, whereas Contains on an empty array would reject all.
			if (filter.Channels.Length > 0)
			{
				Console.WriteLine("Filtering by ConMon channel {0}.", filter.Channels.AsString(false, false, " "));
				subscriptions = subscriptions.Where(filter.MatchesChannel);
			}

			filter.RxStatuses = childOutput.GetPresentEnumEntries(args);

			// As with channels, the status filter is added only when at least one status switch is
			// present.
			if (filter.RxStatuses.Length > 0)
			{
				Console.WriteLine("Filtering by rx status {0}.", filter.RxStatuses.AsString(false, false, " "));
				subscriptions = subscriptions.Where(filter.MatchesRxStatus);
			}

			string deviceName;
			if (args.GetValueForArgument(outputCache, out deviceName))
			{
				var nameFilter = new DeviceNameFilter();
				nameFilter.Filter = filter;
				Console.WriteLine("Filtering by device name {0}.", deviceName);
				// The name is lowered once here and Matches lowers each subscription name, giving
				// a case-insensitive substring test: "amp" matches "Stage-AMP-2".
				nameFilter.DeviceName = deviceName.ToLower();
				Func<ClientSubscription, bool> matches = nameFilter.Matches;
				subscriptions = subscriptions.Where(matches);
			}

			// ToArray runs the chained filters once; BuildImage receives the resulting array,
			// which may be empty.
			NodeFactory.BuildImage(subscriptions.ToArray());
		}

		/// <summary>
		/// Its arrays must be assigned before its methods are used as predicates, because Contains
		/// is called on them directly.
		/// </summary>
		private sealed class SubscriptionFilter
		{
			public SolteRen.ConMon.ChannelType[] Channels;
			public SolteRen.ConMon.RxStatus[] RxStatuses;
			public bool MatchesChannel(ClientSubscription subscription) { return Channels.Contains(subscription.Channel); }
			public bool MatchesRxStatus(ClientSubscription subscription) { return RxStatuses.Contains(subscription.RxStatus); }
		}

		private sealed class DeviceNameFilter
		{
			public SubscriptionFilter Filter;
			public string DeviceName;
			public bool Matches(ClientSubscription subscription) { return subscription.DeviceName.ToLower().Contains(DeviceName); }
		}

		/// <summary>
		/// Builds a help line such as "Filter by the Status channel."
		/// </summary>
		private static string ViewSolution(ChannelType channel) { return "Filter by the " + channel + " channel."; }
		private static string OrderDomain(RxStatus status) { return "Filter by the " + status + " receive status."; }

		private sealed partial class PaneHelper : IEnumerable<Argument>
			, IEnumerator<Argument>
		{
			private Argument parentName;
			/// <summary>
			/// Holds the enumeration state: -2 for a fresh enumerable, 0 when ready to enumerate,
			/// and -1 once disposed.
			/// </summary>
			private int lastSyncObject;
			private int nextWrapper;
			public SwitchArgument containerSet;
			public SwitchArgument previousNode;
			public IEnumerator<SwitchArgument> optionsPosition;
			public IEnumerator<SwitchArgument> propStore;

			[DebuggerHidden]
			public PaneHelper(int state)
			{
				this.lastSyncObject = state;
				// Records the creating thread so that only that thread may reuse this instance as
				// its own enumerator.
				this.nextWrapper = Environment.CurrentManagedThreadId;
			}

			[DebuggerHidden]
			IEnumerator<Argument> IEnumerable<Argument>.GetEnumerator()
			{
				PaneHelper helper;
				// Reuse happens only on the creating thread and only while still fresh; any other
				// call gets an independent PaneHelper starting at state 0.
				if (Environment.CurrentManagedThreadId == nextWrapper && lastSyncObject == -2)
				{
					lastSyncObject = 0;
					helper = this;
				}
				else
				{
					helper = new PaneHelper(0);
				}
				return helper;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<Argument>)this).GetEnumerator();
			}

			Argument IEnumerator<Argument>.Current
			{
				[DebuggerHidden]
				get { return parentName; }
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				// Resetting is refused; a new pass must come from GetEnumerator.
				throw new NotSupportedException();
			}

			void IDisposable.Dispose()
			{
				// States 2 and 3 dispose the enumerator held in optionsPosition, and states 4 and
				// 5 dispose the one in propStore.
				switch (lastSyncObject)
				{
					case 2:
					case 3:
					try
					{ }
					finally
					{
						DeleteFunction();
					}
					break;
				}
				// After the first switch ran its cleanup, the state is -1, so this switch falls to
				// default and returns.
				switch (lastSyncObject)
				{
					default:
					return;

					case 4:
					case 5:
					try
					{ }
					finally
					{
						BuildImage();
					}
					return;
				}
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get { return parentName; }
			}

			private void DeleteFunction()
			{
				// Setting -1 before disposing means a repeated Dispose finds no matching state and
				// does nothing.
				lastSyncObject = -1;
				if (optionsPosition != null)
					optionsPosition.Dispose();
			}

			private void BuildImage()
			{
				lastSyncObject = -1;
				if (propStore != null)
					propStore.Dispose();
			}
		}
	}
}
