/*
 * Defines the "Devices" console command, which selects devices by an optional partial name and
 * prints one or more tables about them. PrintDevices checks each printer switch in a fixed order
 * and calls the matching printer for every switch present, so several tables can appear in one
 * run. If none of those switches was given, it falls back to the general summary table in
 * StoreSerializer. ViewPackage does the name filtering and is public static, so it can be called
 * without an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class QueueInvoker : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
	{
		public QueueInvoker()
		{
		}

		/// <summary>
		/// The arguments are static, so every instance shares one set; PrintDevices reads their
		/// values back by each argument's Name.
		/// </summary>
		private static readonly Argument nameArgument = new OptionalArgument(
			"name", "Partial name filter.");
		private static readonly Argument txArgument = new SwitchArgument(
			't', "TX", "Print information about the device's TX channels.");
		private static readonly Argument rxArgument = new SwitchArgument(
			'r', "RX", "Print information about the device's RX channels.");
		private static readonly Argument connectionsArgument = new SwitchArgument(
			'c', "connections", "Print information about the device's network connections to the local host and its adapters.");
		private static readonly Argument sampleRateArgument = new SwitchArgument(
			's', "samplerate", "Print information about each device's sample rate status.");
		private static readonly Argument manufacturerArgument = new SwitchArgument(
			'm', "manf", "Print information about each device's manufacturer versions status.");
		private static readonly Argument vlanArgument = new SwitchArgument(
			'l', "vlan", "Print information about each device's switch VLAN configuration.");
		private static readonly Argument verboseArgument = new SwitchArgument(
			'v', "verbose", "Print verbose information instead of summaries.");
		private static readonly Argument queryArgument = new SwitchArgument(
			'q', "query", "Print Query-Status information for each device.");
		private static readonly Argument staleArgument = new SwitchArgument(
			'a', "stale", "Print mark stale information for each device.");
		private static readonly Argument changeArgument = new SwitchArgument(
			'h', "change", "Print change flag information for each device.");
		/// <summary>
		/// Passed only to the stale and change printers, so it has no effect unless one of those
		/// switches is also given.
		/// </summary>
		private static readonly Argument zeroArgument = new SwitchArgument(
			'z', "zero", "Zero (reset) specified information for each device.");

		// Overriding.

		public override Cmd Cmd => new Cmd(
			// Name.
			"Devices",
			// Description.
			"Print information about all devices to which connections have been opened.",
			// Execution delegate.
			PrintDevices,
			// Arguments.
			nameArgument, txArgument, rxArgument, connectionsArgument, sampleRateArgument,
			manufacturerArgument, vlanArgument, verboseArgument, queryArgument, staleArgument, changeArgument, zeroArgument
		);

		// Private methods.

		private void PrintDevices(UserArgumentValues arguments)
		{
			// Empty when there are no devices or none match the name filter; only a message is
			// then printed and no switch is checked.
			var devices = ViewPackage(arguments);
			if (devices.Length == 0)
			{
				Console.WriteLine("No devices.");
				return;
			}
			Console.WriteLine("Number of devices: " + devices.Length);
			Console.WriteLine();
			// Records whether any printer switch ran; the summary table below is printed only when
			// this stays false.
			var printed = false;
			// Verbose is not a printer switch on its own, so -v alone prints the summary table in
			// its verbose form.
			var verbose = arguments.ArgumentIsPresent(verboseArgument.Name);
			var zero = arguments.ArgumentIsPresent(zeroArgument.Name);
			if (arguments.ArgumentIsPresent(txArgument.Name))
			{
				TxChannelsPrinter.Print(devices, verbose);
				printed = true;
			}
			if (arguments.ArgumentIsPresent(rxArgument.Name))
			{
				RxChannelsPrinter.Print(devices, verbose);
				printed = true;
			}
			if (arguments.ArgumentIsPresent(connectionsArgument.Name))
			{
				DeviceConnectionsPrinter.Print(devices, verbose);
				printed = true;
			}
			if (arguments.ArgumentIsPresent(sampleRateArgument.Name))
			{
				ControlStack.AttachConnection(devices, verbose);
				printed = true;
			}
			if (arguments.ArgumentIsPresent(manufacturerArgument.Name))
			{
				MenuItemFactory.DeployControl(devices, verbose);
				printed = true;
			}
			if (arguments.ArgumentIsPresent(vlanArgument.Name))
			{
				DirectoryInvoker.ClearServer(devices, verbose);
				printed = true;
			}
			if (arguments.ArgumentIsPresent(queryArgument.Name))
			{
				PathSite.ClearServer(devices, verbose);
				printed = true;
			}
			if (arguments.ArgumentIsPresent(staleArgument.Name))
			{
				OptionsInfo.ShowTreeNode(devices, verbose, zero);
				printed = true;
			}
			if (arguments.ArgumentIsPresent(changeArgument.Name))
			{
				PageType.ClearServer(devices, verbose, zero);
				printed = true;
			}
			// Reached with printed false only when no printer switch was present, for example with
			// no switches, -v alone or -z alone.
			if (printed)
			{
				return;
			}
			StoreSerializer.DeployControl(devices, verbose);
		}

		/// <summary>
		/// Starts from RoutingDevice.All and adds the name filter only when a name value was
		/// supplied. The result is copied into an array so the caller can take its Length and pass
		/// it to several printers without running the filter again.
		/// </summary>
		public static RoutingDevice[] ViewPackage(UserArgumentValues arguments)
		{
			var filter = new NameFilter();
			IEnumerable<RoutingDevice> devices = RoutingDevice.All;
			// Name.
			if (arguments.GetValueForArgument(
				nameArgument.Name, out filter.name))
			{
				// Where is lazy; Matches reads filter.name, which the out argument above has
				// already filled, when ToArray enumerates the devices.
				devices = devices.Where(filter.Matches);
			}
			return devices.ToArray();
		}

		/// <summary>
		/// Keeps the filter text in a field so GetValueForArgument can write it through out and
		/// Matches can serve directly as the Where predicate.
		/// </summary>
		private sealed class NameFilter
		{
			public string name;
			public NameFilter()
			{
			}

			internal bool Matches(RoutingDevice device)
			{
				// Ordinal, case-sensitive substring test against either name; for example "Mix"
				// matches a device named "Mixer-1" but not one named "mixer-1".
				return device.Names.Name.Contains(this.name) ||
					device.Names.ActualName.Contains(this.name);
			}
		}
	}
}
