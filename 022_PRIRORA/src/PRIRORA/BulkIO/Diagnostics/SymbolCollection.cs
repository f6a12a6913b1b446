/*
 * Console command PARAM gets or sets parameter values of the device on one MADI port. Its
 * arguments are the mandatory host and port followed by the shared device parameter arguments. The
 * handler validates both numbers, finds the port, and passes the user's values and the port's
 * first hosted device to DeviceParameterCommand.Execute, which performs the get or set. Errors are
 * caught and printed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.PortsAndHosts;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.Diagnostics
{
    [Export(typeof(CommandBase))]
    sealed class SymbolCollection : CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor()]
        SymbolCollection()
        {
            this.cmd = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", new CmdArgsDelegate(this.HandleCommand), SymbolCollection.Arguments.ToArray<Argument>());
        }

        public override Cmd Cmd
        {
            get
            {
                return cmd;
            }
        }

        static IEnumerable<Argument> Arguments
        {
            get
            {
                // Host and port come first, so they precede the standard parameter arguments in
                // the command's argument order.
                return Enumerables.Flatten<Argument>(new IEnumerable<Argument>[]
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

        void HandleCommand(UserArgumentValues values)
        {
            try
            {
                int rangeNumber;
                // The boolean result is not checked; only a negative value stops the command here.
                values.GetInt32ValueForArgument(MandatoryHostArgument.Name, out rangeNumber);
                if (rangeNumber < 0)
                {
                    Console.WriteLine("Invalid range number {0}.", rangeNumber);
                }
                else
                {
                    int portNumber;
                    values.GetInt32ValueForArgument(MandatoryPortArgument.Name, out portNumber);
                    if (portNumber < 0)
                    {
                        Console.WriteLine("Invalid port number {0}.", portNumber);
                    }
                    else
                    {
                        MainDspCorePrimaryMadiPortDriver madiPort = this.GetMadiPort(rangeNumber, portNumber);
                        if (madiPort == null)
                        {
                            Console.WriteLine("Failed to find port {0} in object with range number {1}.", portNumber, rangeNumber);
                        }
                        else
                        {
                            // Copying to an array lets the code test for no devices and take the
                            // first one; when several are hosted, only devices[0] is addressed.
                            DeviceDriverBase[] devices = madiPort.DevicesHost.HostedDevices.ToArray<DeviceDriverBase>();
                            if (devices.Length == 0)
                            {
                                // The port object is formatted into the message through its
                                // ToString.
                                Console.WriteLine("No devices on {0}", madiPort);
                            }
                            else
                            {
                                DeviceDriverBase deviceDriver = devices[0];
                                // Execute receives the full argument values, including host and
                                // port, along with the chosen driver.
                                DeviceParameterCommand.Execute(values, deviceDriver);
                            }
                        }
                    }
                }
            }
            catch (Exception arg)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", arg.Message);
            }
        }
    }
}
