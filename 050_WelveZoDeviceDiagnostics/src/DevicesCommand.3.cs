using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Device;


namespace WelveZo.Device.Diagnostics
{
	/// <summary>
	/// Class that handles processing console input.
	/// </summary>
	[Export(typeof(Command))]
	internal sealed class DevicesCommand : Command
	{
		/// <summary>
		/// Property to describe the device listing command building for the Dante console commands
		/// <returns>A Cmd built with the required context.</returns>
		/// </summary>
		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("Devices", 
							   "Print information about all known devices that implement PRIRORA ConMon Protocol.",
							   this.OnCommand,													// Handler
							   new OptionalArgument("device name", "Optional device name fragment to filter results by (case insensitive)."),		// Optional
							   new OptionalArgument("number", "Optional channel number/index to filter by."),		// Optional
							   new SwitchValueArgument('c', "components", "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", "*"), 
							   new SwitchArgument('o', "offline pending", "Filters by device components that have offline pending states."), 
							   new SwitchArgument('t', "contractually valid", "Filters by device components that are included in the resolved contract."), 
							   new SwitchArgument('u', "unsync'd", "Filters by device components for which the state is not sync'd."),
							   new SwitchArgument('v', "verbose", "Print verbose information instead of summaries."));
			}
		}

		/// <summary>
		/// Prints the devices, or their components, that match the given filters.
		/// <param name="arguments">The user arguments given to the command.</param>
		/// </summary>
		private void OnCommand(UserArgumentValues arguments)
		{
			var eligibleDevices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().AsEnumerable();
			// The device filter is case-insensitive; ToArray makes the filtered set a fixed
			// snapshot before it is printed.
			if(arguments.GetValueForArgument("device name", out string deviceFilter))
			{
				eligibleDevices = eligibleDevices.Where(x => x.Name.ToLower().Contains(deviceFilter.ToLower())).ToArray();
			}

			// Supplying the components switch, even as "*", turns the output from a device summary
			// into a per-device component listing.
			if(arguments.GetValueForArgument("components", out var componentPath))
			{
				PrintComponents(eligibleDevices, arguments, componentPath);
			}
			else
			{
				// Natural sort orders names like "Dev2" before "Dev10", unlike plain ordinal
				// sorting.
				DevicesPrinter.Print(eligibleDevices.OrderBy(x => x.Name, NaturalSortComparer.Ascending), arguments.ArgumentIsPresent("verbose"));
			}
		}

		/// <summary>
		/// Prints the components of the given devices that match the given filters.
		/// <param name="devices">The devices whose components are printed.</param>
		/// <param name="arguments">The user arguments given to the command.</param>
		/// <param name="componentFilter">Component ID fragment, or "*" for all components.</param>
		/// </summary>
		private static void PrintComponents(IEnumerable<RenraTroDevice> devices, UserArgumentValues arguments, string componentFilter)
		{
			var verbose = arguments.ArgumentIsPresent("verbose");

			// The number filter only narrows components; the plain device listing ignores it.
			var hasChannel = arguments.GetInt32ValueForArgument("number", out var channel);

            // These switches are each an extra condition: absent means no filtering on that
            // property, present keeps only components that meet it.
            var offlinePending = arguments.ArgumentIsPresent("offline pending");
            var contractuallyValid =  arguments.ArgumentIsPresent("contractually valid");
            var unsynchronised = arguments.ArgumentIsPresent("unsync'd");

			foreach(var device in devices)
			{
				var deviceName = device.Name;
				var cache = device.ComponentLookup.ComponentsById;

				// The channel filter is checked on the lookup key, while the ID filter below is
				// checked on the component's parameter ID.
				var filteredComponents = hasChannel ? cache.Where(x => x.Key.Channel == channel).Select(x => x.Value) : cache.Values;
				var allComponents = filteredComponents.ToArray();

				// "*" is the switch's own value for listing every component, so it skips the
				// substring match.
				if(componentFilter != "*")
				{
					allComponents = allComponents.Where(x => x.Id.ParameterId.ToString().ToLower().Contains(componentFilter.ToLower())).ToArray();
				}

				// A device gets this message only when the channel and ID filters leave nothing;
				// components removed only by the state switches are skipped quietly below.
				if(allComponents.Length == 0)
				{
					Console.WriteLine("Device \"{0}\" has no components as specified.\n", deviceName);
					continue;
				}

				// Each Where is a no-op when its switch is off; with several switches on, a
				// component must meet all of them.
				var components = allComponents.Where(x => !offlinePending || x.HasOfflineRequestedState)
										  .Where(x => !contractuallyValid || x.IsContractuallyValid)
										  .Where(x => !unsynchronised || !x.StateIsSynchronised)
										  .ToArray();

				if(components.Length == 0)
				{
					continue;
				}

				// The cast to object lets the null-coalescing fall back to a string when the
				// device has no context.
				Console.WriteLine("Components of {0} ({1}):\n", deviceName, (object)device.Context ?? "no context");
				DeviceComponentsPrinter.Print(components, verbose);
			}
		}
	}
}
