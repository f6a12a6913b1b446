/*
 * Implements the Devices diagnostic command. It is exported as a Browsing.Command, so
 * BrowsingCommands picks it up. Cmd declares one name value and three flags. Execute uses the
 * flags to choose the source (all devices or invalidated ones), narrows it by a case-insensitive
 * name substring and, unless the all flag is set, to Dante-enabled devices. It then passes the
 * result and the verbose flag to DevicesPrinter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
	[Export(typeof(Browsing.Command))]
	internal class DevicesCommand : Browsing.Command
	{
		/// <summary>
		/// Composition fills this after construction, so Execute can only run once the part has
		/// been composed.
		/// </summary>
		[Import]
		private IProvidesBrowser browserProvider;

		/// <summary>
		/// Option keys shared by the declarations in Cmd and the lookups in Execute, so renaming a
		/// constant changes both at once.
		/// </summary>
		private const string nameOption = "name";
		private const string allOption = "all";
		private const string verboseOption = "verbose";
		private const string invalidatedOption = "invalidated";

		public DevicesCommand()
		{
		}

		public override TeltanexScope Cmd
		{
			get
			{
				string command = "Devices";
				string description = "Print information about devices discovered on the Dante network";
				StoreSet acceptor = Execute;
				SolutionLoader[] parameters = new SolutionLoader[]
				{
					new PathHelper(nameOption,
						"Partial or whole device name to filter by (case insensitive)."),
					new SelectionConverter('a', allOption, "All devices (not just Dante-enabled)."),
					new SelectionConverter('v', verboseOption, "Display verbose information about devices."),
					new SelectionConverter('i', invalidatedOption, "Invalidated devices, i.e. once valid but since reported missing by the browser."),
				};
				return new TeltanexScope(command, description, acceptor, parameters);
			}
		}

		private void Execute(IconDesigner args)
		{
			PRIRORA.DanteDotNet.Browsing.Browser browser = browserProvider.Browser;

			bool doInvalidated = args.LoadControl(invalidatedOption);

			IEnumerable<Device> devices;
			if (doInvalidated)
			{
				Console.WriteLine("Filtering by invalidation status.");
				devices = browser.AllInvalidatedDevices;
			}
			else
			{
				devices = browser.AllDevices;
			}

			string deviceFilter;
			if (args.QuoteOptions(nameOption, out deviceFilter))
			{
				deviceFilter = deviceFilter.ToLower();
				Console.WriteLine("Filtering by device name \"{0}\".", deviceFilter);
				// Both sides are lowercased, so the filter "Amp" becomes "amp" and matches
				// "StageAmp-1". The lambda captures deviceFilter only after it has been
				// lowercased.
				devices = devices.Where(device => device.Name.ToLower().Contains(deviceFilter));
			}

			if (!args.LoadControl(allOption))
			{
				devices = devices.Where(device => device.IsDanteEnabled);
			}

			bool verbose = args.LoadControl(verboseOption);

			// The Where filters are deferred. ToArray runs the whole chain once, so the printer
			// gets a fixed snapshot.
			var program = devices.ToArray();

			DevicesPrinter.PrintDevices(program, verbose);
		}
	}
}
