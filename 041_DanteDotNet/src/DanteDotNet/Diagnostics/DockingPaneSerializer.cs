/*
 * Implements a "Devices" console command that selects routing devices, optionally by a partial
 * name, and prints one or more tables about them. ShowDevices gets the device array from
 * CleanDatabase, then calls one printer for each selecting switch present. Every printer gets the
 * shared verbose flag, and the stale and change printers also get the zero flag. When no selecting
 * switch is given, NodeConverter prints a general summary table instead. NodeConverter and
 * WindowSerializer each keep a static Tabulator built from a standard and a verbose column list,
 * and Tabulate is called with the verbose flag.
 */
using System;
using static System.Console;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	#region class DockingPaneSerializer

	/// <summary>
	/// Argument definitions are static fields, so that Cmd, ShowDevices and CleanDatabase all look
	/// values up by the same Name.
	/// </summary>
	internal sealed class DockingPaneSerializer : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
	{
		#region Construction

		public DockingPaneSerializer() {}

		#endregion
		#region Private Methods
		/// <summary>
		/// This is the only argument that carries a value; CleanDatabase reads it into
		/// NameFilter.partialName.
		/// </summary>
		private static readonly Argument nameArgument = new OptionalArgument("name", "Partial name filter.");
		private static readonly Argument txArgument = new SwitchArgument('t', "TX", "Print information about the device's TX channels.");
		private static readonly Argument rxArgument = new SwitchArgument('r', "RX", "Print information about the device's RX channels.");
		private static readonly Argument connectionsArgument = new SwitchArgument('c', "connections", "Print information about the device's network connections to the local host and its adapters.");
		private static readonly Argument sampleRateArgument = new SwitchArgument('s', "samplerate", "Print information about each device's sample rate status.");
		private static readonly Argument manfArgument = new SwitchArgument('m', "manf", "Print information about each device's manufacturer versions status.");
		private static readonly Argument vlanArgument = new SwitchArgument('l', "vlan", "Print information about each device's switch VLAN configuration.");
		private static readonly Argument verboseArgument = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");
		private static readonly Argument queryArgument = new SwitchArgument('q', "query", "Print Query-Status information for each device.");
		private static readonly Argument staleArgument = new SwitchArgument('a', "stale", "Print mark stale information for each device.");
		private static readonly Argument changeArgument = new SwitchArgument('h', "change", "Print change flag information for each device.");
		private static readonly Argument preferredArgument = new SwitchArgument('p', "preferred", "Preferred Master setting for each device.");
		private static readonly Argument syncExtArgument = new SwitchArgument('e', "syncext", "Sync To External setting for each device.");
		/// <summary>
		/// Prints nothing by itself; its presence is read into zeroOption and passed only to the
		/// stale and change printers.
		/// </summary>
		private static readonly Argument zeroArgument = new SwitchArgument('z', "zero", "Zero (reset) specified information for each device.");
		/// <summary>
		/// A new Cmd is built on each read of this property, with ShowDevices as the handler and
		/// all fourteen arguments attached.
		/// </summary>
		public override Cmd Cmd => new Cmd("Devices",
			"Print information about all devices to which connections have been opened.",
			ShowDevices,
			nameArgument,
			txArgument,
			rxArgument,
			connectionsArgument,
			sampleRateArgument,
			manfArgument,
			vlanArgument,
			verboseArgument,
			queryArgument,
			staleArgument,
			changeArgument,
			preferredArgument,
			syncExtArgument,
			zeroArgument
			);
		/// <summary>
		/// Switches can be combined, and the selected printers run in the fixed order below; for
		/// example, -t -r prints the TX table and then the RX table.
		/// </summary>
		private void ShowDevices(UserArgumentValues args)
		{
			RoutingDevice[] allDevices = CleanDatabase(args);
			// Stops here when there are no devices at all or when the name filter matched none,
			// before any printer runs.
			if (allDevices.Length == 0)
			{
				WriteLine("No devices.");
				return;
			}
			WriteLine($"Number of devices: {allDevices.Length}");
			WriteLine();


			// Records whether any switch chose a printer; if none did, the default summary is
			// printed at the end.
			bool shownAny = false;

			bool verbose = args.ArgumentIsPresent(verboseArgument.Name);
			bool zeroOption = args.ArgumentIsPresent(zeroArgument.Name);
			if (args.ArgumentIsPresent(txArgument.Name))
			{
				TxChannelsPrinter.Print(allDevices, verbose);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(rxArgument.Name))
			{
				RxChannelsPrinter.Print(allDevices, verbose);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(connectionsArgument.Name))
			{
				DeviceConnectionsPrinter.Print(allDevices, verbose);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(sampleRateArgument.Name))
			{
				WindowSerializer.RebuildServer(allDevices, verbose);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(manfArgument.Name))
			{
				DiskLoader.CheckDatabase(allDevices, verbose);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(vlanArgument.Name))
			{
				ConnectionQueue.PublishLine(allDevices, verbose);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(queryArgument.Name))
			{
				WindowOptions.PublishLine(allDevices, verbose);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(staleArgument.Name))
			{
				ImageTree.AllocateBookmark(allDevices, verbose, zeroOption);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(changeArgument.Name))
			{
				SolutionHelper.PublishLine(allDevices, verbose, zeroOption);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(preferredArgument.Name))
			{
				ProcessType.PublishLine(allDevices, verbose);
				shownAny = true;
			}
			if (args.ArgumentIsPresent(syncExtArgument.Name))
			{
				SymbolDictionary.PublishLine(allDevices, verbose);
				shownAny = true;
			}
			if (shownAny)
			{
				return;
			}
			// Reached only when none of the eleven selecting switches is present, so verbose or
			// zero given alone still ends up here, and zero is then ignored.
			NodeConverter.AllocateBookmark(allDevices, verbose);
		}
		/// <summary>
		/// Public and static, so the same selection can be reused outside this command. Without the
		/// name argument it returns every device from GetAllRoutingDevices; with it, only the
		/// devices whose Name or ActualName contains the value.
		/// </summary>
		public static RoutingDevice[] CleanDatabase(UserArgumentValues args)
		{
			NameFilter nameFilter = new NameFilter();
			IEnumerable<RoutingDevice> availableDevices = RoutingDevice.GetAllRoutingDevices().AsEnumerable();
			// The out parameter writes straight into the filter's field, so the Where predicate
			// sees the supplied text. The filter is applied only when the argument was given.
			if (args.GetValueForArgument(nameArgument.Name, out nameFilter.partialName))
			{
				availableDevices = availableDevices.Where(nameFilter.Matches);
			}
			// ToArray runs the filtered sequence once, so the length check and every printer work
			// on the same set of devices.
			return availableDevices.ToArray();
		}
		
		#endregion

		#region Nested Types
		/// <summary>
		/// Keeps the filter text as state, so that Matches can be passed to Where as a method
		/// group.
		/// </summary>
		private sealed class NameFilter
		{
			public string partialName;
			public NameFilter() {}

			internal bool Matches(RoutingDevice device)
			{
				// string.Contains is an ordinal, case-sensitive match; for example, "Amp" matches
				// "Amp-01" but not "amp-01".
				return device.Names.Name.Contains(this.partialName) || device.Names.ActualName.Contains(this.partialName);
			}
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// Builds the default summary table. Standard columns show name, state, online flag and channel
	/// counts, and the verbose list adds endpoints, sample rate, readiness, errors and clocking
	/// settings. A null IsOnline is shown as not online.
	/// </summary>
	internal static class NodeConverter
	{
		private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
			new ColumnDefinition<RoutingDevice>[]
			{
				#region Standard columns
				new ColumnDefinition<RoutingDevice>("name", device => device.Names),
				new ColumnDefinition<RoutingDevice>("state", device => device.State),
				new ColumnDefinition<RoutingDevice>("online", device => (device.IsOnline ?? false).ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>("TX", device => device.TxChannelCount),
				new ColumnDefinition<RoutingDevice>("RX", device => device.RxChannelCount)
				#endregion
			},
			new ColumnDefinition<RoutingDevice>[]
			{
				#region Verbose columns
				new ColumnDefinition<RoutingDevice>("DAPI resource ID", device => device.DapiResourceId),
				ColumnDefinition<RoutingDevice>.Build<PerNetworkResources<DeviceConnection>>("primary endpoint", device => device.NetworkInterfacesHandler.Connections, connections => GetRemoteEndpoint(connections, NetworkId.Primary)),
				ColumnDefinition<RoutingDevice>.Build<PerNetworkResources<DeviceConnection>>("secondary endpoint", device => device.NetworkInterfacesHandler.Connections, connections => GetRemoteEndpoint(connections, NetworkId.Secondary)),
				ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateHandler>("srate", device => device.SampleRateHandler, GetCurrentRate),
				new ColumnDefinition<RoutingDevice>("ready", device => device.RoutingReadyHandler.RoutingIsReady.ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>("chans valid", device => device.HasValidChannels.ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>("loopback", device => device.SupportsLoopback ? device.LoopbackIsEnabled.ToCheckMarkString() : "n/s"),
				new ColumnDefinition<RoutingDevice>("unlicensed", device => device.Unlicensed.ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>("prot. ver", device => device.ProtocolVersion),
				new ColumnDefinition<RoutingDevice>("opens", device => device.OpenAttemptsCount),
				new ColumnDefinition<RoutingDevice>("caps. est.", device => device.CapabilitiesQueried ? device.CapabilitiesEstablishedTime.ToString() : string.Empty),
				new ColumnDefinition<RoutingDevice>("error", device => device.ErrorCausingErrorState),
				new ColumnDefinition<RoutingDevice>("error action", device => device.LastActionInErrorState),
				ColumnDefinition<RoutingDevice>.Build<DeviceClockingStatusHandler>("pref. master", device => device.ClockingStatusHandler, GetPreferredMaster),
				ColumnDefinition<RoutingDevice>.Build<DeviceClockingStatusHandler>("sync to ext.", device => device.ClockingStatusHandler, GetClockSource)
				#endregion
			});
		/// <summary>
		/// Returns null while the handler has no latest status, leaving the empty cell for the
		/// tabulator to render.
		/// </summary>
		private static object GetCurrentRate(DeviceSampleRateHandler handler)
		{
			DeviceSampleRateStatus status = handler.LatestStatus;
			return status?.CurrentRate;
		}
		/// <summary>
		/// A missing clocking status yields null here, and GetClockSource below follows the same
		/// pattern.
		/// </summary>
		private static object GetPreferredMaster(DeviceClockingStatusHandler handler)
		{
			ClockingStatus status = handler.LatestStatus;
			return status?.PreferredMaster;
		}
		private static object GetClockSource(DeviceClockingStatusHandler handler)
		{
			ClockingStatus status = handler.LatestStatus;
			return status?.ClockSource;
		}
		/// <summary>
		/// Checks that a resource exists for the network before indexing, so a device with only a
		/// primary connection gets null in the secondary endpoint column.
		/// </summary>
		private static object GetRemoteEndpoint(PerNetworkResources<DeviceConnection> connections, NetworkId networkId)
		{
			if (!connections.HasResourceForNetwork(networkId))
			{
				return null;
			}
			DeviceConnection connection = connections[networkId];
			// The ?. also covers a null connection stored for that network.
			return connection?.RemoteEndpoint;
		}

		/// <summary>
		/// Prints the summary for the given devices, passing verbose through to Tabulate.
		/// </summary>
		public static void AllocateBookmark(IEnumerable<RoutingDevice> allDevices, bool verbose)
		{
			WriteLine(tabulator.Tabulate(allDevices, verbose));
		}
	}
	/// <summary>
	/// Builds the sample-rate table for the samplerate switch. Every column after name reads the
	/// device's SampleRateHandler.LatestStatus.
	/// </summary>
	internal static class WindowSerializer
	{
		private static readonly Tabulator<RoutingDevice> tabulator
			= new Tabulator<RoutingDevice>(
			new ColumnDefinition<RoutingDevice>[]
			{
				#region Standard Columns
				new ColumnDefinition<RoutingDevice>("name", device => device.Names),
				ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>("current rate", device => device.SampleRateHandler.LatestStatus, status => status.CurrentRate)
				#endregion
			},
			new ColumnDefinition<RoutingDevice>[]
			{
				#region Verbose Columns
				ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>("mode", device => device.SampleRateHandler.LatestStatus, status => status.Mode),
				ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>("new rate", device => device.SampleRateHandler.LatestStatus, GetNewRate),
				ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>("available rates", device => device.SampleRateHandler.LatestStatus, status => status.AvailableRates.AsString(false, false, ","))
				#endregion
			});
		/// <summary>
		/// A NewRate of zero is shown as an empty cell; for example, 48000 prints as 48000 and 0
		/// prints nothing.
		/// </summary>
		private static object GetNewRate(DeviceSampleRateStatus status)
		{
			uint newRate = status.NewRate;
			if (newRate == 0)
			{
				return string.Empty;
			}
			return newRate;
		}
		/// <summary>
		/// Asserts that the device list is not null before tabulating; ShowDevices passes the array
		/// returned by CleanDatabase.
		/// </summary>
		public static void RebuildServer(IEnumerable<RoutingDevice> allDevices, bool verbose)
		{
			PriroraAssert.Assert(allDevices != null, $"{nameof(allDevices)} != null");
			WriteLine(tabulator.Tabulate(allDevices, verbose));
		}
	}
}
