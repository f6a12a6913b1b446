/*
 * Defines the PARAM console command, which resolves a MADI port from a range number and a port
 * number, then passes all arguments to DeviceParameterCommand.Execute for the first device hosted
 * on that port. Its argument list combines the mandatory host and port arguments with
 * DeviceParameterCommand.StandardArguments. A negative number, an unknown port or a port without
 * devices ends the command with a message, and any exception is caught and printed.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

#endregion

namespace BulkIO
{
    /// <summary>
    /// Program command that allows the user to get/set parameters of a device on a MADI port.
    /// </summary>
    [Export(typeof(CommandBase))]
    internal sealed class XmlFileHelper : CommandBase
    {
        #region Fields

        private readonly Cmd _cmd;

        #endregion

        #region Construction

        [ImportingConstructor]
        private XmlFileHelper() : base()
        {
            // The combined argument sequence is turned into an array with ToArray before it is
            // handed to Cmd.
            _cmd = new Cmd("PARAM", 
                           "Gets/sets values of parameters of devices on MADI ports.", 
                           RebuildServer, 
                           DisableDirectory.ToArray());
        }

        #endregion

        #region Properties

        /// <summary>
        /// The command.
        /// </summary>
        public override Cmd Cmd
        {
            get { return _cmd; }
        }

        static private System.Collections.Generic.IEnumerable<Argument> DisableDirectory
        {
            get
            {
                // Combines the two mandatory location arguments with the standard parameter
                // arguments into one sequence, which is rebuilt on each access of this property.
                return Enumerables.Flatten<Argument>(new Argument[]
                {
                    MandatoryHostArgument,
                    MandatoryPortArgument
                }, DeviceParameterCommand.StandardArguments);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the command.
        /// </summary>
        private void RebuildServer(UserArgumentValues argValues)
        {
            try
            {
                int portRange;
                // The success flag is ignored, so validity is judged only by the sign of the value
                // below.
                argValues.GetInt32ValueForArgument(MandatoryHostArgument.Name, out portRange);

                // Zero is accepted and only negative numbers are rejected here. A non-negative
                // number that matches nothing is handled by the null check on GetMadiPort.
                if (portRange < 0)
                {
                    Console.WriteLine("Invalid range number {0}.", portRange);
                    return;
                }

                int port;
                argValues.GetInt32ValueForArgument(MandatoryPortArgument.Name, out port);

                if (port < 0)
                {
                    Console.WriteLine("Invalid port number {0}.", port);
                    return;
                }

                var madiPort = GetMadiPort(portRange, port);
                // Null means no port matches the pair, for example range 3 having no port 9.
                if (madiPort == null)
                {
                    Console.WriteLine("Failed to find port {0} in object with range number {1}.", port, portRange);
                    return;
                }

                // ToArray takes a snapshot of the hosted devices, so the emptiness check and First
                // both see the same set.
                var deviceDrivers = madiPort.DevicesHost.HostedDevices.ToArray();
                if (!deviceDrivers.Any())
                {
                    Console.WriteLine("No devices on {0}", madiPort);
                    return;
                }

                // When several devices are hosted on the port, only the first is used, and the
                // others cannot be reached through this command.
                var deviceDriver = deviceDrivers.First();
                DeviceParameterCommand.Execute(argValues, deviceDriver);
            }
            catch (Exception e)
            {
                // Only the exception message is printed, and the exception does not propagate out
                // of the command.
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", e.Message);
            }
        }

        #endregion
    }
}
