/*
 * Provides the PARAM console command, exported for composition as a CommandBase, which reads or
 * writes parameters of a device on one MADI port. Its arguments are the mandatory host and port
 * numbers followed by the standard arguments of DeviceParameterCommand. OnExecute validates both
 * numbers, resolves the port through the base class, and passes the argument values with the
 * port's first hosted device to DeviceParameterCommand.Execute.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.BulkIO.Diagnostics
{
	[Export(typeof(CommandBase))]
	internal sealed class ParamCommand : CommandBase
	{
		private readonly Cmd cmd;

		[ImportingConstructor]
		private ParamCommand()
		{
			// The argument list is materialised once here from the flattened sequence built by
			// Arguments.
			this.cmd = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", new CmdArgsDelegate(this.OnExecute), Arguments.ToArray());
		}
		public override Cmd Cmd
		{
			get
			{
				return this.cmd;
			}
		}
		private static IEnumerable<Argument> Arguments
		{
			get
			{
				return Enumerables.Flatten(new IEnumerable<Argument>[]
				{
					new Argument[]
					{
						CommandBase.MandatoryHostArgument,
						CommandBase.MandatoryPortArgument
					},
					DeviceParameterCommand.StandardArguments
				});
			}
		}
		private void OnExecute(UserArgumentValues argValues)
		{
			try
			{
				int rangeIndex;
				argValues.GetInt32ValueForArgument(CommandBase.MandatoryHostArgument.Name, out rangeIndex);
				// Negative numbers are rejected before the port lookup.
				if (rangeIndex < 0)
				{
					Console.WriteLine("Invalid range number {0}.", rangeIndex);
				}
				else
				{
					int index;
					argValues.GetInt32ValueForArgument(CommandBase.MandatoryPortArgument.Name, out index);
					if (index < 0)
					{
						Console.WriteLine("Invalid port number {0}.", index);
					}
					else
					{
						MainDspCorePrimaryMadiPortDriver madiPort = this.GetMadiPort(rangeIndex, index);
						if (madiPort == null)
						{
							Console.WriteLine("Failed to find port {0} in object with range number {1}.", index, rangeIndex);
						}
						else
						{
							// The hosted devices are copied to an array so emptiness can be tested
							// and the first one taken; any further devices are not touched.
							DeviceDriverBase[] array = madiPort.DevicesHost.HostedDevices.ToArray<DeviceDriverBase>();
							if (array.Length == 0)
							{
								Console.WriteLine("No devices on {0}", madiPort);
							}
							else
							{
								DeviceDriverBase device = array[0];
								DeviceParameterCommand.Execute(argValues, device);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", ex.Message);
			}
		}
	}
}
