/*
 * Defines the CLOSE diagnostic command. It looks up an existing device from the mandatory
 * device-name argument, disposes that device to close its connection and reports success on the
 * console.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using PRIRORA.CmdInterp;
	using PRIRORA.DanteDotNet.Diagnostics;
	using PRIRORA.DanteDotNet.Diagnostics.Routing;
	using PRIRORA.DanteDotNet.Routing;

	internal sealed class BitmapConverter : Command
	{
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("CLOSE", "Close an open connection to a device", ConnectPage, CommonDiagnostics.MandatoryDeviceNameArg);
			}
		}

		private void ConnectPage(UserArgumentValues outputCollection)
		{
			// A null result ends the command quietly, with nothing printed. The name is read
			// before Dispose, so the success message never touches the disposed device.
			RoutingDevice device = GetExistingDeviceFromArg(outputCollection);

			if ((object)device == null)
			{
				return;
			}

			string deviceName = device.Names.Name;

			device.Dispose();
			System.Console.WriteLine(@"Successfully closed connection to ""{0}"".", deviceName);
		}
	}
}
