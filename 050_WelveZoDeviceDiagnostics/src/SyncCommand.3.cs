using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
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
	internal sealed class SyncCommand : Command
	{
		/// <summary>
		/// Property to describe the synchronisation command building for the Dante console commands.
		/// <returns>A Cmd built with the required context.</returns>
		/// </summary>
		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("SYNC", "Attempts to synchronise devices by pushing out any unsynchronised parameter states.", 
					this.OnCommand,					// Handler
					new OptionalArgument("deviceName", "Full or partial name of the device(s) to be synchronised; omit to target all known devices."));		// Optional
			}
		}

		/// <summary>
		/// Synchronises the devices selected by the user arguments.
		/// <param name="arguments">The user arguments given to the command.</param>
		/// </summary>
		private void OnCommand(UserArgumentValues arguments)
		{
			SynchroniseDevices(this.GetEligibleDevices(arguments));
		}

		/// <summary>
		/// A filter for eligible devices based on the given arguments
		/// <param name="arguments">The passed user arguments.</param>
		/// <returns>A list of eligible PRIRORA ConMon devices</returns>
		/// </summary>
		private IEnumerable<RenraTroDevice> GetEligibleDevices(UserArgumentValues arguments)
		{
			var devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().AsEnumerable();

			// This filter is case-sensitive, unlike the Devices and REVALIDATE commands, and is
			// not copied with ToArray.
			if(arguments.GetValueForArgument("deviceName", out string deviceFilter))
			{
				devices = devices.Where(x => x.Name.Contains(deviceFilter));
			}

			return devices;
		}

		/// <summary>
		/// Pushes out unsynchronised states of the given devices
		/// <param name="devices">The filtered list of active devices.</param>
		/// </summary>
		private static void SynchroniseDevices(IEnumerable<RenraTroDevice> devices)
		{
			// ToArray evaluates the lazy filter once here, so the empty check and the loop work
			// from the same snapshot of devices.
			var unsynchronised = devices.Where(x => !x.Synchroniser.IsSynchronised).ToArray();

			// Prints the message both when nothing matched the name and when every matched device
			// is already synchronised.
			if(unsynchronised.Length == 0)
			{
				Console.WriteLine("No devices to synchronise.");
				return;
			}

			foreach(var device in unsynchronised)
			{
				// Logged as a warning so manual synchronisation shows in the device trace.
				device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Synchronising via command line.");
				// Context is included because the name alone may not tell devices apart; a null
				// context leaves that part empty.
				var deviceIdentifier = String.Format("{0} ({1})", device.Name, device.Context);

				Console.WriteLine("Synchronising {0}.", deviceIdentifier);

				// A failure is reported and the loop goes on to the remaining devices.
				if(!device.Synchroniser.Synchronise())
				{
					Console.WriteLine("Failed to synchronise {0}.", deviceIdentifier);
				}
			}
		}
	}
}
