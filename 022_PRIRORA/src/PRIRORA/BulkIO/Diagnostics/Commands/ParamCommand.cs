/*
 * Implements the diagnostic PARAM command, which gets or sets parameter values of a device on a
 * MADI port. Its argument list is the mandatory host and port arguments followed by
 * DeviceParameterCommand.StandardArguments. Execute reads the two numbers, rejects negative values
 * and resolves the port with GetMadiPort. It then passes the first hosted device to
 * DeviceParameterCommand.Execute, which handles the parameter arguments. Errors are printed rather
 * than thrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.Diagnostics.Commands
{
    [Export(typeof(CommandBase))]
    internal sealed class ParamCommand : CommandBase
    {
        private readonly Cmd cmd;

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        private ParamCommand()
        {
            // The argument sequence is copied to an array here, so the command keeps the list
            // built at construction.
            cmd = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", Execute,
                          Arguments.ToArray());
        }

        #region CommandBase members

        public override Cmd Cmd { get { return cmd; } }

        #endregion

        /// <summary>
        /// Each read builds a new sequence that puts the host and port arguments ahead of the
        /// standard device parameter arguments.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Argument> Arguments
        {
            get
            {
                // The host and port arguments followed by the device parameter arguments.
                return Enumerables.Flatten<Argument>(new System.Collections.Generic.IEnumerable<Argument>[]
                {
                    new Argument[] { MandatoryHostArgument, MandatoryPortArgument },
                    DeviceParameterCommand.StandardArguments
                });
            }
        }

        private void Execute(UserArgumentValues argumentValues)
        {
            try
            {
                int portRange;
                // The success flag is not checked; only the resulting value is tested below.
                argumentValues.GetInt32ValueForArgument(MandatoryHostArgument.Name, out portRange);
                if(portRange < 0)
                {
                    Console.WriteLine("Invalid range number {0}.", portRange);
                    return;
                }

                int portNumber;
                argumentValues.GetInt32ValueForArgument(MandatoryPortArgument.Name, out portNumber);
                if(portNumber < 0)
                {
                    Console.WriteLine("Invalid port number {0}.", portNumber);
                    return;
                }

                // Get the port object.
                MainDspCorePrimaryMadiPortDriver porter = GetMadiPort(portRange, portNumber);
                // A port that cannot be found is reported with both numbers and ends the command.
                if(porter == null)
                {
                    Console.WriteLine("Failed to find port {0} in object with range number {1}.", portNumber, portRange);
                    return; 
                }

                // Get the kind of devices on this port.
                var devices = porter.DevicesHost.HostedDevices.ToArray();
                // A port with no hosted devices is reported by its string form, and no parameters
                // are handled.
                if(devices.Length == 0)
                {
                    Console.WriteLine("No devices on {0}", porter);
                    return;
                }
                // Only the first hosted device is used, so on a port hosting two devices the
                // second is never reached by this command.
                var device = devices[0];

                // Handle the command.
                DeviceParameterCommand.Execute(argumentValues, device);
            }
            catch(Exception e)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", e.Message);
            }
        }
    }
}
