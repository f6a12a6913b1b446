/*
 * Adds a Connect command to the given command level. When it runs, it takes the address and port
 * from the arguments or falls back to the driver's stored values. If the driver is connected, it
 * prints the old endpoint and calls ReduceDisk first. It then stores the new endpoint on the
 * driver and passes it to BuildFile.
 */
using PRIRORA.CmdInterp;
using System;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// SerialConnection plugin Connect command
	/// </summary>
	internal sealed class ConnectCommand : SerialConnectionPluginCommand
	{
		/// <summary>
		/// These names must match the name strings given to the two SwitchValueArgument fields,
		/// because OnInvoked looks values up by these constants.
		/// </summary>
		public const string ServerAddressArgumentName = "serverAddress";
		public const string ServerPortArgumentName = "serverPort";

        public ConnectCommand(TextFileMethodTree serialConnectionDriver, CmdLevel cmdLevel) : 
		base(serialConnectionDriver)
		{
			// The static argument fields are set before any instance constructor runs, so the
			// array here never holds nulls.
			cmdLevel.AddCmd(new Cmd(
			name: "Connect",
			description: "Attempt to make a serial connection.",
			cmdArgsDelegate: OnInvoked,
			arguments: new[] { serverAddressArgument, serverPortArgument }));
		}
		
		/// <summary>
		/// Argument 1 of 2: Address of the Server
		/// </summary>
		private static readonly SwitchValueArgument serverAddressArgument = new SwitchValueArgument(
				shortName: 'a',
				name: "serverAddress",
				description: "Address of the Server");

		/// <summary>
		/// Argument 2 of 2: Port of the Server
		/// </summary>
		private static readonly SwitchValueArgument serverPortArgument = new SwitchValueArgument(
				shortName: 'p',
				name: "serverPort",
				description: "Port of the Server");

		/// <summary>
		/// Command callback
		/// </summary>
		private void OnInvoked(UserArgumentValues args)
		{
			if (!args.GetValueForArgument(ServerAddressArgumentName, out string addressString))
			{
				// With no address given, the connection is rebuilt to the driver's current
				// address.
				addressString = serialConnectionDriver.ConnectionAddress;
			}
			
			// A missing or non-numeric port falls back to the stored port; for example, "-p abc"
			// reuses the driver's ConnectionPort.
			if (!args.GetValueForArgument(ServerPortArgumentName, out string portString) ||
			    !int.TryParse(portString, out int port))
			{
				port = serialConnectionDriver.ConnectionPort;
			}

			if (serialConnectionDriver.IsConnected)
			{
				// This runs before the new values are stored, so the message shows the old
				// endpoint.
				Console.WriteLine("Disconnecting from {0}:{1}", serialConnectionDriver.ConnectionAddress, serialConnectionDriver.ConnectionPort);
				serialConnectionDriver.OrderSelectionAndPublishLine.ReduceDisk(false);
			}
			
			Console.WriteLine("Connecting to {0}:{1}.", addressString, port);
			// The driver stores the endpoint before BuildFile, so Status and Disconnect later
			// report the new endpoint.
			serialConnectionDriver.ConnectionAddress = addressString;
			serialConnectionDriver.ConnectionPort = port;
			serialConnectionDriver.OrderSelectionAndPublishLine.BuildFile(addressString, port);
		}
	}
}
