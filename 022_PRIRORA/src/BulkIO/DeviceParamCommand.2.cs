/*
 * Implements the PARAM command, which reads or writes parameters of the device on one MADI port.
 * The argument list is the host and port arguments followed by DeviceParameterCommand's standard
 * arguments. OnExecute resolves the port, takes its hosted devices, and hands the first one,
 * together with all parsed arguments, to DeviceParameterCommand.Execute. Each failed step prints a
 * message and returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace BulkIO
{
	[Export(typeof (CommandBase))]
    internal sealed class DeviceParamCommand : CommandBase
	{
		private readonly Cmd command;

        [ImportingConstructor]
        private DeviceParamCommand()
        {
            command = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", OnExecute, AllArguments.ToArray());
        }

        public override Cmd Cmd
        {
            get
            {
                return this.command;
            }
        }

        private static IEnumerable<Argument> AllArguments
        {
            get
            {
                // Host and port come first, then the shared parameter arguments, flattened into
                // one sequence for the Cmd.
                return Enumerables.Flatten(new[] { new Argument[] { MandatoryHostArgument, MandatoryPortArgument }, DeviceParameterCommand.StandardArguments });
            }
        }

        private void OnExecute(UserArgumentValues arguments)
        {
            try
            {
                int rangeNumber;
                arguments.GetInt32ValueForArgument(MandatoryHostArgument.Name, out rangeNumber);
                // Negative numbers are rejected before any lookup; zero passes.
                if (rangeNumber < 0)
                {
                    Console.WriteLine("Invalid range number {0}.", rangeNumber);
                    return;
                }

                int portNumber;
                arguments.GetInt32ValueForArgument(MandatoryPortArgument.Name, out portNumber);
                if (portNumber < 0)
                {
                    Console.WriteLine("Invalid port number {0}.", portNumber);
                    return;
                }

                MainDspCorePrimaryMadiPortDriver port = GetMadiPort(rangeNumber, portNumber);
                if (port == null)
                {
                    Console.WriteLine("Failed to find port {0} in object with range number {1}.", portNumber, rangeNumber);
                    return;
                }

                // Taken as an array so that the count check and the index below see the same
                // snapshot of hosted devices.
                DeviceDriverBase[] devices = port.DevicesHost.HostedDevices.ToArray();
                if (devices.Length == 0)
                {
                    Console.WriteLine("No devices on {0}", port);
                    return;
                }

                // Only the first hosted device is addressed; any further devices on the port are
                // not touched.
                var device = devices[0];
                DeviceParameterCommand.Execute(arguments, device);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", ex.Message);
            }
        }
    }
}
