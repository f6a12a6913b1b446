/*
 * Implements the PARAM command, which resolves a MADI port from a range number and a port number
 * and hands the remaining user arguments to DeviceParameterCommand for the first device hosted on
 * that port. The command's argument list is the two mandatory location arguments followed by the
 * standard parameter arguments, and it is built once in the constructor. Validation failures and
 * any thrown exception are reported on the console rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace BulkIO
{
    /// <summary>
    /// Represents the command which allows the user to get/set device parameter values.
    /// </summary>
    [Export(typeof(CommandBase))]
    sealed class DeviceParamCommand: CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor]
        DeviceParamCommand()
        {
            // Arguments is enumerated here into the array the Cmd keeps, so the parameter
            // arguments are the ones DeviceParameterCommand exposes at construction.
            cmd = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", new CmdArgsDelegate(Execute), Arguments.ToArray());
        }

        public override Cmd Cmd
        {
            get
            {
                return cmd;
            }
        }

        void Execute(UserArgumentValues argumentValues)
        {
            try
            {
                argumentValues.GetInt32ValueForArgument(MandatoryHostArgument.Name, out var rangeNumber);
                // Negative values are rejected before the lookup, while zero passes through to
                // GetMadiPort.
                if (rangeNumber < 0)
                {
                    Console.WriteLine("Invalid range number {0}.", (object)rangeNumber);
                    return;
                }

                argumentValues.GetInt32ValueForArgument(MandatoryPortArgument.Name, out var portNumber);
                if (portNumber < 0)
                {
                    Console.WriteLine("Invalid port number {0}.", (object)portNumber);
                    return;
                }

                var madiPort = GetMadiPort(rangeNumber, portNumber);
                if (madiPort is null)
                {
                    Console.WriteLine("Failed to find port {0} in object with range number {1}.", portNumber, rangeNumber);
                    return;
                }

                PRIRORA.IODevice.DeviceDriverBase[] array = madiPort.DevicesHost.HostedDevices.ToArray();
                if (array.Length == 0)
                {
                    Console.WriteLine("No devices on {0}", madiPort.ToString());
                    return;
                }

                // Only the first hosted device is used, and other devices on the same port are not
                // addressed by this command.
                var deviceDriverBase = array[0];
                DeviceParameterCommand.Execute(argumentValues, deviceDriverBase);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", ex.Message);
            }
        }

        static IEnumerable<Argument> Arguments
        {
            get
            {
                // Concatenates the location arguments ahead of the standard ones, so host and port
                // come first in the argument list.
                return new IEnumerable<Argument>[]
                {
                    new Argument[]
                    {
                        MandatoryHostArgument,
                        MandatoryPortArgument
                    },
                    DeviceParameterCommand.StandardArguments
                }.Flatten();
            }
        }
    }
}
