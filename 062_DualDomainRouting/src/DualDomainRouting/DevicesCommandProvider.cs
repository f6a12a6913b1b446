/*
 * Adds a "Devices" console command that prints the configured dual-domain devices, or a fixed
 * message when there are none. A 'v' or "verbose" switch chooses the detailed printout over the
 * summary.
 */
using System;

using PRIRORA.CmdInterp;

namespace DualDomainRouting
{
	internal sealed class DevicesCommandProvider
	{
		const string VerboseArgumentName = "verbose";

		/// <summary>
		/// Each read builds a new Cmd, and the switch name here must match the one ListDevices
		/// looks up.
		/// </summary>
		public CmdBase Command =>
			new Cmd(
				"Devices", "List configured devices.", ListDevices,
				new SwitchArgument('v', VerboseArgumentName, "Display verbose information rather than a summary."));

		void ListDevices(UserArgumentValues arguments)
		{
			var configuredDevices = PRIRORA.DualDomainRouting.Reporting.ConfiguredDevicesReporter.ConfiguredDevices;
			if (configuredDevices.Count == 0)
			{
				Console.WriteLine("No DDR devices configured.");
				return;
			}
			PRIRORA.TempestDante.IODevice.Diagnostics.DanteDeviceDriversPrinter.Print(configuredDevices, arguments.ArgumentIsPresent(VerboseArgumentName));
		}
	}
}
