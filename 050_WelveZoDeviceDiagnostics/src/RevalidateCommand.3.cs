using System;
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
	internal sealed class RevalidateCommand : Command
	{
		/// <summary>
		/// Property to describe the revalidation command building for the Dante console commands
		/// <returns>A Cmd built with the required context.</returns>
		/// </summary>
		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("REVALIDATE", "Revalidates device(s) by requesting a bulk status update.", 
					this.OnCommand,							// Handler
					new OptionalArgument("device name", "Device name fragment to filter results by (case insensitive)."));		// Optional
			}
		}

		/// <summary>
		/// Invalidates and then validates the matching devices.
		/// <param name="arguments">The user arguments given to the command.</param>
		/// </summary>
		private void OnCommand(UserArgumentValues arguments)
		{
			// With no name fragment every RenraTroDevice is revalidated.
			var devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().AsEnumerable();

			if(arguments.GetValueForArgument("device name", out string deviceFilter))
			{
				devices = devices.Where(x => x.Name.ToLower().Contains(deviceFilter.ToLower())).ToArray();
			}


			foreach(var device in devices)
			{
				// Logged as a warning so manual revalidations can be told apart in the device
				// trace.
				device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Revalidating via command line.");

				Console.WriteLine("Revalidating {0}.", device);
				var monitor = device.State;

				// Validation only runs after invalidation succeeds; a failed invalidate skips
				// validate, and each failure names its device while the loop goes on.
				if(!monitor.Invalidate())
				{
					Console.WriteLine("Failed to invalidate {0}.", device);
				}
				else if(!monitor.Validate(false))
				{
					Console.WriteLine("Failed to validate {0}.", device);
				} 
			}
		}
	}
}
