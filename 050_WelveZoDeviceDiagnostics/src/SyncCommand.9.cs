/*
 * Adds a SYNC console command that pushes unsynchronised parameter states out to devices.
 * GetTargetDevices picks all devices, or those whose names contain the given text.
 * SynchroniseDevices keeps only the ones whose Synchroniser reports they are not synchronised and
 * calls Synchronise on each, reporting any failure.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
	[System.ComponentModel.Composition.Export (typeof(Command))]
	sealed class SyncCommand : Command
	{
		/// <summary>
		/// Unlike the other commands, this argument name has no space, so users must type it
		/// exactly this way.
		/// </summary>
		private const string deviceNameArgument = "deviceName";

		private readonly ILooksUpDevices devicesLookup;

		[System.ComponentModel.Composition.ImportingConstructor]
		SyncCommand (ILooksUpDevices devicesLookup)
		{
			this.devicesLookup = devicesLookup;
		}

		#region implemented abstract members of Command

		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd (
					"SYNC",
					"Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
					Execute,
					new OptionalArgument (deviceNameArgument, "Full or partial name of the device(s) to be synchronised; omit to target all known devices.")
				);
			}
		}

		void Execute (UserArgumentValues args)
		{
			SynchroniseDevices (GetTargetDevices (args));
		}
		IEnumerable<RenraTroDevice> GetTargetDevices (UserArgumentValues args)
		{
			var devices = devicesLookup.AllDevices.AsEnumerable ();

			string deviceName;
			if (args.GetValueForArgument (deviceNameArgument, out deviceName))
			{
				// Contains is case-sensitive here, unlike the other commands, and the filter stays
				// lazy until the ToArray in SynchroniseDevices runs it.
				devices = devices.Where (device => device.Name.Contains (deviceName));
			}
			return devices;
		}

		#endregion

		#region private functions

		static void SynchroniseDevices (IEnumerable<RenraTroDevice> devices)
		{
			// The IsSynchronised check is made once, before any device is synchronised, so the set
			// of targets is fixed before the loop starts.
			var devicesToSynchronise = devices.Where (device => device.Synchroniser.IsSynchronised == false).ToArray ();
			if (devicesToSynchronise.Length == 0)
			{
				System.Console.WriteLine ("No devices to synchronise.");
			}
			else
			{
				foreach (var device in devicesToSynchronise)
				{
					device.TraceSource.TraceEvent (TraceEventType.Warning, 0, "Synchronising via command line.");
					// string.Format turns a null Context into an empty string, which gives a
					// description like "Name ()".
					string deviceDescription = string.Format ("{0} ({1})", device.Name, device.Context);
					System.Console.WriteLine ("Synchronising {0}.", deviceDescription);
					var synchroniser = device.Synchroniser;
					// A false result only prints a message; the loop goes on with the next device
					// and does not retry.
					bool success = synchroniser.Synchronise ();
					if (success == false)
					{
						System.Console.WriteLine ("Failed to synchronise {0}.", deviceDescription);
					}
				}
			}
		}

		#endregion
	}
}
