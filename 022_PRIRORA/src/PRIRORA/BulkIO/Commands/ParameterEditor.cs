/*
 * Registers a PARAM console command that reads or writes parameters of the device on one MADI
 * port. Execute checks the range and port numbers and finds the port. It then takes the port's
 * first hosted device and passes the same argument values to DeviceParameterCommand.Execute, whose
 * own arguments are appended to this command's through StandardArguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using PRIRORA.CmdInterp;

namespace PRIRORA.BulkIO.Commands
{
	[Export(typeof(CommandBase))]
	sealed class ParameterEditor : CommandBase
	{
		private readonly Cmd editParams = null;

		[ImportingConstructor]
		private ParameterEditor()
		{
			editParams = new Cmd(
				string.Format("PARAM"),
				string.Format("Gets/sets values of parameters of devices on MADI ports."),
				Execute,
				StandardArguments.ToArray()
			);
		}

		/// <summary>
		/// Gets the command.
		/// </summary>
		public override Cmd Cmd
		{
			get
			{
				return (editParams);
			}
		}
		/// <summary>Standard arguments.</summary>
		private static IEnumerable<Argument> StandardArguments
		{
			get
			{
				// The host and port arguments come first, followed by whatever
				// DeviceParameterCommand declares, so both sets are parsed from one command line.
				return (
				    Enumerables.Flatten
					(
						new IEnumerable<Argument>[]
						{
							new[] {MandatoryHostArgument, MandatoryPortArgument },
							DeviceParameterCommand.StandardArguments
						}
					)
				);
			}
		}

		/// <summary>Executes the specified arguments.</summary>
		/// <param name="argumentValues">The arguments.</param>
		private void Execute(UserArgumentValues argumentValues)
		{
			try
			{
				int portRangeNum;

				// The success flag is not checked here; only a negative value is rejected below.
				argumentValues.GetInt32ValueForArgument(MandatoryHostArgument.Name, out portRangeNum);

				if (portRangeNum < 0)
				{
					Console.WriteLine("Invalid range number {0}.", portRangeNum);
					return;
				}

				int portNum;

				argumentValues.GetInt32ValueForArgument(MandatoryPortArgument.Name, out portNum);

				if (portNum < 0)
				{
					Console.WriteLine("Invalid port number {0}.", portNum);
					return;
				}

				var port = GetMadiPort(portRangeNum, portNum);

				if (port == null)
				{
					Console.WriteLine("Failed to find port {0} in object with range number {1}.", portNum, portRangeNum);
					return;
				}

				var devices = port.DevicesHost.HostedDevices.ToArray();

				if (devices.Length == 0)
				{
					Console.WriteLine("No devices on {0}", port);
					return;
				}

				// Only the first hosted device is edited, and any others on the port are left
				// alone.
				var device = devices[0];

				DeviceParameterCommand.Execute(argumentValues, device);
			}
			catch (Exception e)
			{
				// Any exception from the lookup or the parameter command ends up here as a console
				// message.
				Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", e.Message);
			}
		}
	}
}
