/*
 * Defines the FORCE console command, which makes an instance of a named device driver on MADI
 * ports. Execute requires the deviceType argument before anything else. It then chooses among
 * every port of every range, one port, or every port of one range, using the same "all", host and
 * port arguments as the other device commands. Each path resolves the type name to DeviceSettings
 * once and calls DeviceManager.ForceDevice with each port's GlobalIndex. Exceptions are caught and
 * printed rather than passed on.
 */
using PRIRORA.CmdInterp;
using PRIRORA;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.IODevice;

namespace BulkIO
{
    /// <summary>
    /// Forces instances of device drivers on MADI ports depending on command
    /// line arguments.
    /// </summary>
    [Export(typeof(CommandBase))]
    internal sealed class ForceCommand : CommandBase
    {
        /// <summary>
        /// Created once in the constructor and returned by Cmd.
        /// </summary>
        private readonly TeltanexScope command;

        [ImportingConstructor]
        private ForceCommand()
            : base()
        {
            // The first argument is a named deviceType component declared only by this command;
            // host, port and all come from CommandBase.
            command = new TeltanexScope(
                "FORCE", 
                "Forces instances of device drivers on I/O ports.",
                Execute,
                new ComponentCollection(
                    "deviceType",
                    "Type of device to configure (string - use \"supported\" switch to see valid input)."),
                OptionalHostArgument,
                OptionalPortArgument,
                SwitchAllArgument);
        }

        public override TeltanexScope Cmd
        {
            get { return command; }
        }

        private void Execute(IconDesigner arguments)
        {
            try
            {
                string deviceType;
                // The type is checked before the "all" switch, so even "all" is refused when no
                // type is given.
                bool parsed = arguments.QuoteOptions("deviceType", out deviceType);
                if (!parsed)
                {
                    Console.WriteLine(
                        "You must specify the type of device in order to force an instance of the driver.");
                    return;
                }

                if (arguments.LoadControl("all"))
                {
                    ForceOnAllPorts(deviceType);
                    return;
                }

                int hostNumber;
                // The host argument serves as the port range number for all the lookups below.
                if (!arguments.DisconnectDialog(OptionalHostArgument.Name, out hostNumber))
                {
                    Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                    return;
                }

                int portNumber;
                if (arguments.DisconnectDialog(OptionalPortArgument.Name, out portNumber))
                    ForceOnPort(hostNumber, portNumber, deviceType);
                else
                    ForceOnPortRange(hostNumber, deviceType);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error forcing devices: {0}", exception.Message);
            }
        }

        /// <summary>
        /// Returns without output when the range or the device settings cannot be resolved.
        /// Otherwise it prints one line per port, labelled with the range number as entered and
        /// IndexOnHost + 1. For example, range 2 and port index 0 print as "2.1".
        /// </summary>
        private void ForceOnPortRange(int rangeNumber, string deviceType)
        {
            MadiPortRangeDriver registration = GetMadiPortRange(rangeNumber);
            if (registration == null)
                return;
            DeviceSettings deviceSettings = GetDeviceSettings(deviceType);
            if (deviceSettings == null)
                return;
            foreach (var port in registration.PrimaryMadiPortDrivers)
                Console.WriteLine(
                    DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ?
                        "Forced {0} on {1}." :
                        "Failed to force {0} on {1}.",
                    deviceType,
                    string.Format("{0}.{1}", rangeNumber, port.IndexOnHost + 1));
        }

        /// <summary>
        /// The label here uses the port number as entered, without adding 1, unlike the range and
        /// all-ports paths.
        /// </summary>
        private void ForceOnPort(int rangeNumber, int portNumber, string deviceType)
        {
            var port = GetMadiPort(rangeNumber, portNumber);
            if (port == null)
                return;
            DeviceSettings deviceSettings = GetDeviceSettings(deviceType);
            if (deviceSettings == null)
                return;
            string description = string.Format("{0}.{1}", rangeNumber, portNumber);
            Console.WriteLine(
                DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ?
                    "Forced {0} on {1}." :
                    "Failed to force {0} on {1}.",
                deviceType,
                description);
        }

        /// <summary>
        /// Settings are resolved once before any port is touched, so an unknown type forces
        /// nothing.
        /// </summary>
        private void ForceOnAllPorts(string deviceType)
        {
            var outputDeviceSettings = GetDeviceSettings(deviceType);
            if (outputDeviceSettings == null)
                return;
            var outputDeviceRanges = DeviceManager.MadiPortRangeDrivers;
            // Each port is paired with its range so that a failure message can name both.
            var outputPortRangePortPairs = from outputDeviceRange in outputDeviceRanges
                                           from outputPort in outputDeviceRange.PrimaryMadiPortDrivers
                                           select new
                                           {
                                               portRange = outputDeviceRange,
                                               port = outputPort
                                           };
            // ForceDevice runs inside the where clause, so forcing happens only when the foreach
            // below enumerates this deferred query. Removing that loop would force nothing.
            var unableToForceDevicesOnPorts = from outputObj in outputPortRangePortPairs
                                              where !DeviceManager.ForceDevice(outputDeviceSettings, outputObj.port.GlobalIndex)
                                              select outputObj;
            // Both parts are shown one-based: range GlobalIndex 0 with port IndexOnHost 3 prints
            // "1.4". Successful forces print nothing.
            var failedDescriptions = from failed in unableToForceDevicesOnPorts
                                     select string.Format(
                                         "{0}.{1}",
                                         failed.portRange.GlobalIndex + 1,
                                         failed.port.IndexOnHost + 1);
            foreach (var failedDescription in failedDescriptions)
                Console.WriteLine("Failed to force device on {0}.", failedDescription);
        }
    }
}
