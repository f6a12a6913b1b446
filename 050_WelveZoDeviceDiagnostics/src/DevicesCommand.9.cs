/*
 * Adds a Devices console command that prints either device summaries or filtered lists of device
 * components. Execute first narrows the devices by an optional case-insensitive name fragment. If
 * the components switch has a value, PrintComponents filters each device's components by channel,
 * parameter ID fragment and three state switches before printing them. Otherwise the devices go to
 * DevicesPrinter with only the verbose flag, so the channel and state filters have no effect in
 * that mode.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
	[Export (typeof(Command))]
	sealed class DevicesCommand : Command
	{
		/// <summary>
		/// Each constant names an argument both in BuildCmd and where Execute and PrintComponents
		/// read it, so renaming one means renaming it in every place.
		/// </summary>
		private const string deviceNameArgument = "device name";
		private const string channelArgument = "number";
		private const string offlinePendingSwitch = "offline pending";
		private const string contractuallyValidSwitch = "contractually valid";
		private const string unsyncedSwitch = "unsync'd";
		private const string verboseSwitch = "verbose";

		private const string componentsSwitch = "components";
		/// <summary>
		/// Passing this value to the components switch skips the ID filter and keeps every
		/// component on the selected channel.
		/// </summary>
		private const string allComponents = "*";

		private readonly ILooksUpDevices devicesLookup;

		[ImportingConstructor]
		DevicesCommand (ILooksUpDevices devicesLookup)
		{
			this.devicesLookup = devicesLookup;
		}

		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd (
					"Devices",
					@"Print information about all known devices that implement PRIRORA ConMon Protocol.",
					Execute,
					new OptionalArgument (deviceNameArgument, "Optional device name fragment to filter results by (case insensitive)."),
					new OptionalArgument (channelArgument, "Optional channel number/index to filter by."),
					new SwitchValueArgument ('c', componentsSwitch, @"Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", allComponents),
					new SwitchArgument ('o', offlinePendingSwitch, "Filters by device components that have offline pending states."),
					new SwitchArgument ('t', contractuallyValidSwitch, "Filters by device components that are included in the resolved contract."),
					new SwitchArgument ('u', unsyncedSwitch, "Filters by device components for which the state is not sync'd."),
					new SwitchArgument ('v', verboseSwitch, "Print verbose information instead of summaries.")
				);
			}
		}


		void Execute (UserArgumentValues args)
		{
			var devices = devicesLookup.AllDevices.AsEnumerable ();

			string deviceName;
			if (args.GetValueForArgument (deviceNameArgument, out deviceName))
			{
				// IndexOf with OrdinalIgnoreCase matches anywhere in the name, so the fragment
				// "mon" matches a device named "ConMon-1".
				devices = devices.Where (device => device.Name.IndexOf (deviceName, System.StringComparison.OrdinalIgnoreCase) >= 0).ToArray ();
			}

			string componentFragment;
			// The mode depends on whether the components switch has a value: with one, components
			// are printed; without one, device summaries are printed.
			if (args.GetValueForArgument (componentsSwitch, out componentFragment))
			{
				PrintComponents (devices, args, componentFragment);
			}
			else
			{
				DevicesPrinter.Print (devices, args.ArgumentIsPresent (verboseSwitch));
			}
		}

		#region private functions

		static void PrintComponents (System.Collections.Generic.IEnumerable<RenraTroDevice> devices, UserArgumentValues args, string componentFragment)
		{
			bool isVerbose = args.ArgumentIsPresent (verboseSwitch);

			int channel;
			// If no channel can be read, every component of the device is kept instead of being
			// filtered by channel.
			bool componentChannelIsSpecified = args.GetInt32ValueForArgument (channelArgument, out channel);
			bool requireOfflineRequestedState = args.ArgumentIsPresent (offlinePendingSwitch);
			bool requireContractuallyValid = args.ArgumentIsPresent (contractuallyValidSwitch);
			bool requireStateIsNotSynchronised = args.ArgumentIsPresent (unsyncedSwitch);

			foreach (var device in devices)
			{
				string deviceName = device.Name;
				var components = device.ComponentLookup.ComponentsById;
				var componentsOfrequestedChannel = componentChannelIsSpecified ?
					components.Where (kvp => kvp.Key.Channel == channel).Select (kvp => kvp.Value) :
					components.Values;
				var validComponents = componentsOfrequestedChannel.ToArray ();

				// Both sides are lower-cased before Contains, so a fragment "GAIN" matches a
				// parameter ID whose text is "InputGain".
				if (componentFragment != allComponents) // i.e. component ID search filter provided
				{
					validComponents = validComponents.Where (component => component.Id.ParameterId.ToString ().ToLower ().Contains (componentFragment.ToLower ())).ToArray ();
				}

				// This message covers only the channel and ID filters; if the three state switches
				// remove every remaining component, the device prints nothing at all.
				if (validComponents.Length == 0)
				{
					System.Console.WriteLine ("Device \"{0}\" has no components as specified.\n", deviceName);
				}
				else
				{
					// An absent switch lets every component through its Where, while present
					// switches combine as AND; for example, -o with -u keeps only components that
					// have an offline requested state and are not synchronised.
					var filteredComponents = validComponents.
						Where (component => requireOfflineRequestedState == false || component.HasOfflineRequestedState).
						Where (component => requireContractuallyValid == false || component.IsContractuallyValid).
						Where (component => requireStateIsNotSynchronised == false || component.StateIsSynchronised == false).
						ToArray ();
					if (filteredComponents.Length != 0)
					{
						// A null Context is shown as "no context" so the header line always has
						// text in the parentheses.
						System.Console.WriteLine ("Components of {0} ({1}):\n", deviceName, device.Context ?? "no context");
						DeviceComponentsPrinter.Print (filteredComponents, isVerbose);
					}
				}
			}
		}

		#endregion
	}
}
