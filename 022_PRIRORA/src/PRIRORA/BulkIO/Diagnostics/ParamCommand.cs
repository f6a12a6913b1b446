/*
 * Adds a PARAM console command that gets or sets parameter values of the device on one MADI port.
 * It takes a mandatory range number and port number plus DeviceParameterCommand's standard
 * arguments. OnExecute validates both numbers and looks up the port. It then passes the port's
 * first hosted device to DeviceParameterCommand.Execute, which does the actual get or set.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.Generic;

namespace PRIRORA.BulkIO.Diagnostics
{
	[Export(typeof(CommandBase))]
	sealed class ParamCommand : CommandBase
	{
		private readonly Cmd cmd;

		[ImportingConstructor]
		private ParamCommand()
		{
			cmd = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", OnExecute, Arguments.ToArray());
		}

		public override Cmd Cmd
		{
			get
			{
				return cmd;
			}
		}

		private static IEnumerable<Argument> Arguments
		{
			get
			{
				// The host and port arguments come first in the list, followed by the shared
				// parameter arguments.
				return Enumerables.Flatten<Argument>(new[] { MandatoryHostArgument, MandatoryPortArgument }, DeviceParameterCommand.StandardArguments);
			}
		}

		private void OnExecute(UserArgumentValues arguments)
		{
			try
			{
				int rangeNumber;
				arguments.GetInt32ValueForArgument(MandatoryHostArgument.Name, out rangeNumber);
				// Only negative values are rejected here. Whether the upper bound is valid is left
				// to GetMadiPort.
				if (rangeNumber < 0)
				{
					Console.WriteLine("Invalid range number {0}.", rangeNumber);
				}
				else
				{
					int portNumber;
					arguments.GetInt32ValueForArgument(MandatoryPortArgument.Name, out portNumber);
					if (portNumber < 0)
					{
						Console.WriteLine("Invalid port number {0}.", portNumber);
					}
					else
					{
						var port = GetMadiPort(rangeNumber, portNumber);
						if (port == null)
						{
							Console.WriteLine("Failed to find port {0} in object with range number {1}.", portNumber, rangeNumber);
						}
						else
						{
                            // The hosted devices are copied into an array so that emptiness can be
                            // tested and the first element taken.
                            var hostedDevices = port.DevicesHost.HostedDevices.ToArray();
							if (hostedDevices.Length == 0)
							{
								Console.WriteLine("No devices on {0}", port);
							}
							else
							{
								// Only the first hosted device is used. Any other devices on the
								// same port cannot be reached through this command.
								var device = hostedDevices[0];
								DeviceParameterCommand.Execute(arguments, device);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", e.Message);
			}
		}
	}
}
