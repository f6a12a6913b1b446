/*
 * Two console commands, each exported to MEF as a shared ICommand, print DDR state while the
 * server runs. DevicesCommand reads the configured devices from an injected reporter and prints
 * either a summary or verbose details, depending on a switch. ResourcesCommand prints projected
 * usage and then allocated usage, taken from two property-imported reporters. MenuItemType
 * implements ICommand only to reject reads of Cmd.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.DualDomainRouting.Diagnostics
{
	/// <summary>
	/// Prints information about configured DDR devices while the server is
	/// running.
	/// </summary>
	[Export(typeof(ICommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DevicesCommand : ICommand
	{
		/// <summary>
		/// The same text names the switch in Cmd and is used for the lookup in PrintDevices, so
		/// both must keep using this constant.
		/// </summary>
		private const String verboseFlag = "verbose";

		private readonly ConfiguredDevicesReporter devicesReporter;

		[ImportingConstructor]
		private DevicesCommand(ConfiguredDevicesReporter devicesReporter)
		{
			this.devicesReporter = devicesReporter;
		}

		/// <summary>
		/// Expression-bodied, so every read of Cmd builds a new Cmd object.
		/// </summary>
		public CmdBase Cmd => new Cmd
		(
			"Devices",
			"List configured devices.",
			PrintDevices,
			new SwitchArgument
			(
				'v',
				verboseFlag,
				"Display verbose information rather than a summary."
			)
		);

		private void PrintDevices(UserArgumentValues arguments)
		{
			var devices = devicesReporter.ConfiguredDevices;

			// With no devices, only this message is printed and the printer is never called.
			if (devices.Count == 0)
			{
				Console.WriteLine("No DDR devices configured.");
				return;
			}

			// The switch's presence becomes a boolean: true asks for verbose output, false for a
			// summary.
			DanteDeviceDriversPrinter.Print(devices, arguments.ArgumentIsPresent(verboseFlag));
		}
	}

	internal abstract class MenuItemType : ICommand
	{
		/// <summary>
		/// Explicit implementation, so the throw happens only when Cmd is read through ICommand.
		/// </summary>
		CmdBase ICommand.Cmd
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Prints information about current allocation of resources while the
	/// server is running.
	/// </summary>
	[Export(typeof(ICommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ResourcesCommand : ICommand
	{
		/// <summary>
		/// default! silences the nullable warning; MEF assigns these imports after construction, so
		/// they must not be read inside a constructor.
		/// </summary>
		[Import]
		private AggregatedProjectedResourcesUsageReporter ProjectedUsageReporter { get; set; } = default!;

		[Import]
		private AggregatedAllocatedResourcesUsageReporter AllocatedUsageReporter { get; set; } = default!;

		public CmdBase Cmd => new Cmd
		(
			"RESources",
			"Displays projected and allocated usage of DDR resources.",
			PrintResources
		);

		/// <summary>
		/// Headings and order are fixed: projected usage first, then allocated.
		/// </summary>
		private void PrintResources()
		{
			Console.WriteLine("Projected resources:");
			ResourcesUsagePrinter.Print(this.ProjectedUsageReporter.Usage);

			Console.WriteLine("Allocated resources:");
			ResourcesUsagePrinter.Print(this.AllocatedUsageReporter.Usage);
		}
	}
}
