/*
 * Implements the PARAM command, which gets or sets parameter values of the device hosted on one
 * MADI port. The host and port arguments come first and are followed by the standard arguments
 * shared through DeviceParameterCommand. Execute checks both indexes, looks the port up, takes the
 * first hosted device and passes the full argument set to DeviceParameterCommand.Execute for the
 * actual get or set. Errors are printed rather than thrown.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.Diagnostics;

using PRIRORA.CmdInterp;

using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Parameter;

namespace BulkIO
{
	[Export(typeof(CommandBase))]
	internal sealed class MadiDriverParamCommand : CommandBase
	{
		private readonly Cmd cmd;		

		[ImportingConstructor]
		private MadiDriverParamCommand()
		{
			cmd = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", Execute, Arguments.ToArray());
		}

		private static IEnumerable<Argument> Arguments
		{
			get
			{
				var hostAndPortArguments = new[]
							{
								MandatoryHostArgument,
								MandatoryPortArgument,
							};

				// Host and port are placed before the standard parameter arguments, which sets
				// their order in the command's argument list.
				return Enumerables.Flatten(hostAndPortArguments, DeviceParameterCommand.StandardArguments);
			}
		}

		public override Cmd Cmd { get { return cmd; } }

		private void Execute(UserArgumentValues arguments)
		{
			try
			{
				int hostIndex;
				// The bool result is not used; the negative check below is the only check of the
				// value before lookup.
				arguments.GetInt32ValueForArgument(MandatoryHostArgument.Name, out hostIndex);
				if (hostIndex < 0)
				{
					System.Console.WriteLine("Invalid range number {0}.", hostIndex);
					return;
				}

				int portIndex;
				arguments.GetInt32ValueForArgument(MandatoryPortArgument.Name, out portIndex);
				if (portIndex < 0)
				{
					System.Console.WriteLine("Invalid port number {0}.", portIndex);
					return;
				}

				var hostPort = GetMadiPort(hostIndex, portIndex);
				
				if (hostPort == null)
				{
					System.Console.WriteLine("Failed to find port {0} in object with range number {1}.", portIndex, hostIndex);
					return;
				}
				
				// The devices are copied into an array so the count check and the indexing read
				// one snapshot.
				var devices = hostPort.DevicesHost.HostedDevices.ToArray();
				if (devices.Length == 0)
				{
					System.Console.WriteLine("No devices on {0}", hostPort);
					return;
				}

				// Only the first hosted device is used; any others on the port are never reached
				// by this command.
				var device = devices[0];
				DeviceParameterCommand.Execute(arguments, device);
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", ex.Message);
			}
		}
	}
}
