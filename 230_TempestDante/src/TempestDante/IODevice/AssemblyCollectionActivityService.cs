/*
 * Provides the console command "Purge", which removes devices from the local system through the
 * imported Purger. BuildCmd wires Execute to the command with one optional device-name argument.
 * Execute purges by name when that argument is supplied, and otherwise purges every device that is
 * not online, then prints the outcome.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
	[Export(typeof(IDeviceCommand))]
	internal sealed class AssemblyCollectionActivityService : IDeviceCommand
	{
		#region delegate members

		public const string lastLogAndversionAvailable = "Purge";
		public const string messageAvailableAndcontainerInstance = "Removes Dante devices that aren't online from the local system.";

		public static readonly OptionalArgument valuesDisposedAndversionAvailable = new OptionalArgument("deviceName", "Optional name of a device, which may be full or partial.");

		[Import]
		private Purger purger;

		#endregion
		#region IDeviceCommand implementation

		public CmdBase BuildCmd()
		{
			return new Cmd(lastLogAndversionAvailable, messageAvailableAndcontainerInstance, Execute, valuesDisposedAndversionAvailable);
		}


		#endregion

		#region privates

		private void Execute(UserArgumentValues args)
		{
			string deviceName; // purge device

			// The out value is used only when the argument was actually supplied.
			if (args.GetValueForArgument(valuesDisposedAndversionAvailable.Name, out deviceName))
				PurgeByName(deviceName);
			else
				PurgeAllNotOnline();
		}

		private void PurgeByName(string deviceName)
		{
			string purgedName;

			// A returned count of zero is the failure case; otherwise purgedName carries the name
			// the purger reports back, not the possibly partial text typed.
			if (purger.PurgeDevicesByName(deviceName, out purgedName) == 0)
			{
				Console.WriteLine("Failed to purge \"{0}\" from the system.", deviceName);
			}
			else
			{
				Console.WriteLine("Purged {0}.", purgedName);
			}
		}

		private void PurgeAllNotOnline()
		{
			int purgedCount = purger.PurgeAllDevicesNotOnline();

			if (purgedCount == 0)
			{
				Console.WriteLine("No devices could be purged at the present time.");
			}
			else
			{
				// The plural suffix is added only above one: a count of 1 prints "Purged 1
				// device." and a count of 3 prints "Purged 3 devices."
				Console.WriteLine("Purged {0} device{1}.", purgedCount, purgedCount > 1 ? "s" : string.Empty);
			}
		}
		#endregion
	}
}
