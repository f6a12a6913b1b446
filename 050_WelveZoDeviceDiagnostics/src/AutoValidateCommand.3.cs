using System;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;


namespace WelveZo.Device.Diagnostics
{
	/// <summary>
	/// Class that handles processing console input.
	/// </summary>
	[Export(typeof(Command))]
	internal sealed class AutoValidateCommand : Command
	{
		/// <summary>
		/// Property to describe the autovalidation command building for the Dante console commands
		/// <returns>A Cmd built with the required context.</returns>
		/// </summary>
		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("AutoVALidate", "Auto Validate PRIRORA ConMon devices after sending buffered messages.",
					this.OnCommand,									// Handler
					new MandatoryArgument("state", "Boolean state to be applied: true starts auto-validation; false stops auto-validation."),		// Mandatory
					new OptionalArgument("device", "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)"));		// Optional
			}
		}

		/// <summary>
		/// Applies the auto validation state to the matching devices.
		/// <param name="arguments">The user arguments given to the command.</param>
		/// </summary>
		private void OnCommand(UserArgumentValues arguments)
		{
			string deviceFilter = null;
			string input_channel = null;

			// The device argument is optional, so the filter stays null unless the user gave it;
			// null means every RenraTroDevice is targeted.
			if(arguments.ArgumentIsPresent("device") && arguments.GetValueForArgument("device", out input_channel))
			{
			    // Lower-cased once here and matched against lower-cased names, making the filter
			    // case-insensitive as its help text promises.
			    deviceFilter = input_channel.ToLower();
			}

			// A missing or unparsable state ends the command silently, before any device is
			// touched.
			if(!arguments.GetBoolValueForArgument("state", out var state))
			    return;

			var eligibleDevices = (deviceFilter != null) ?
			    DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().Where(x => x.Name.ToLower().Contains(deviceFilter))
				.ToArray() : 
			    DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().ToArray();

			// With no filter and no devices nothing is printed; the failure message is only for a
			// filter that matched nothing.
			if(eligibleDevices.Length == 0)
			{
				if(deviceFilter != null)
				{
					// Echoes the text as typed rather than the lower-cased filter.
					Console.WriteLine("Failed to resolve \"{0}\" to a device.", input_channel);
				}
				
				return;
			}

			foreach(RenraTroDevice device in eligibleDevices)
			{
			    device.TxBuffer.SetAutoValidateDevice(state);
			    Console.WriteLine("Set Auto Validation state to {0} for {1}.", state, device);
			}
		}
	}
}
