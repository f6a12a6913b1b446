/*
 * Provides the console command "Devices", which lists the Dante device drivers hosted by the
 * imported DevicesHost. Execute can narrow the list by a name fragment and prints a notice when
 * nothing matches. Otherwise it passes the matches to the printer, in basic or verbose form
 * depending on the 'v' switch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
	[Export(typeof(IDeviceCommand))]
	internal sealed class SolutionFactoryActivityService : IDeviceCommand
	{
		private const string NameArgument = "name";
		private const string VerboseArgument = "verbose";

		private readonly DevicesHost devicesHost;

		[ImportingConstructor]
		private SolutionFactoryActivityService(DevicesHost host)
		{
			devicesHost = host;
		}

		public CmdBase BuildCmd()
		{
			return new Cmd("Devices", "Print information about Dante IO device drivers.", Execute,
				new OptionalArgument(NameArgument,
					"Optional device name fragment to filter results by (case insensitive)."),
				new SwitchArgument('v', VerboseArgument, "Display verbose information about Dante IO devices instead of a basic summary."));
		}

		#region privates

		private void Execute(UserArgumentValues args)
		{
			// Input
			IEnumerable<DanteDeviceDriver> devices = devicesHost.HostedDevices.OfType<DanteDeviceDriver>();
			string nameFilter;

			if (args.GetValueForArgument(NameArgument, out nameFilter))
			{
				// Both sides are lowered, which gives a case-insensitive substring match: a filter
				// of "AMP" keeps a device named "StageAmp-1".
				string lowerFilter = nameFilter.ToLower();
				devices = from d in devices where d.Name.ToLower().Contains(lowerFilter) select d;
			}

			// Process
			DanteDeviceDriver[] matches = devices.ToArray();

			// The array built above evaluates the filter query once, so the empty check and the
			// printer see the same set.
			if (matches.Length == 0)
			{
				Console.WriteLine("No devices found.");
				return;
			}

			// Output
			DanteDeviceDriversPrinter.Print(matches, args.ArgumentIsPresent(VerboseArgument));
		}

		#endregion
	}
}
