/*
 * Exports a "CLOSE" command that finds an existing device from the mandatory name argument. It
 * disposes the device to close its connection and then prints the device's name.
 */
using PRIRORA.DanteDotNet;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(Command))]
	internal sealed class CloseCommand : Command
	{
		public CloseCommand() { }

		public override Cmd Cmd =>
			new Cmd(
				"CLOSE",
				"Close an open connection to a device",
				CloseConnection,
				CommonDiagnostics.MandatoryDeviceNameArg);

		private void CloseConnection(UserArgumentValues args)
		{
			var device = GetExistingDeviceFromArg(args);
			// Without an existing device, this method prints nothing and disposes nothing.
			if (device == null)
				return;

			// The name is read before Dispose so the message does not touch the disposed device.
			string name = device.Names.Name;

			device.Dispose();
			Console.WriteLine("Successfully closed connection to \"{0}\".", name);
		}
	}
}
