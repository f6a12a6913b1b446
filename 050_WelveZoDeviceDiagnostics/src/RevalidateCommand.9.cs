/*
 * Adds a REVALIDATE console command that invalidates and then validates the state of each chosen
 * device. With no name fragment every known device is processed; with one, only names containing
 * it, ignoring case. Each device gets a warning trace event and a console line before its state is
 * reset.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
	[System.ComponentModel.Composition.Export (typeof(Command))]
	sealed class RevalidateCommand : Command
	{
		private const string deviceNameArgument = "device name";
		private readonly ILooksUpDevices devicesLookup;

		[System.ComponentModel.Composition.ImportingConstructor]
		RevalidateCommand (ILooksUpDevices devicesLookup)
		{
			this.devicesLookup = devicesLookup;
		}

		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd (
					"REVALIDATE",
					"Revalidates device(s) by requesting a bulk status update.",
					Execute,
					new OptionalArgument (deviceNameArgument, @"Device name fragment to filter results by (case insensitive).")
				);
			}
		}

		void Execute (UserArgumentValues args)
		{
			var devices = devicesLookup.AllDevices.AsEnumerable ();

			string deviceName;
			if (args.GetValueForArgument (deviceNameArgument, out deviceName))
			{
				devices = devices.Where (device => device.Name.IndexOf (deviceName, System.StringComparison.OrdinalIgnoreCase) >= 0).ToArray ();
			}

			foreach (var device in devices)
			{
				device.TraceSource.TraceEvent (TraceEventType.Warning, 0, "Revalidating via command line.");
				System.Console.WriteLine ("Revalidating {0}.", device);
				var deviceState = device.State;
				// Validate runs only after Invalidate succeeds, so at most one failure message is
				// printed per device, and a failure does not stop the loop over the remaining
				// devices.
				if (deviceState.Invalidate () == false)
				{
					System.Console.WriteLine ("Failed to invalidate {0}.", device);
				}
				else if (deviceState.Validate () == false)
				{
					System.Console.WriteLine ("Failed to validate {0}.", device);
				}
			}
		}
	}
}
