/*
 * Implements the FORCE command, which places an instance of a named device driver on MADI ports.
 * The device type is required, and the switch and argument rules then pick every port, one host's
 * range or a single port, as CLEAR does. Each path looks up the device settings for the type,
 * stops quietly if there are none, and calls DeviceManager.ForceDevice with the port's global
 * index. Exceptions are caught and printed to the console.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;

using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace BulkIO
{
    [Export(typeof(CommandBase))]
    internal sealed class MadiDriverForceCommand : CommandBase
    {
        private readonly Cmd cmd;

        [ImportingConstructor]
        private MadiDriverForceCommand()
        {
            cmd = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", Execute,
                new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input)."),
                OptionalHostArgument,
                OptionalPortArgument,
                SwitchAllArgument);
        }

        public override Cmd Cmd { get { return cmd; } }

        private void Execute(UserArgumentValues arguments)
        {
            try
            {
                string deviceType;
                // The device type is checked before the "all" switch, so a forced "all" still
                // needs a type.
                if (!arguments.GetValueForArgument("deviceType", out deviceType))
                {
                    System.Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
                    return;
                }
                if (arguments.ArgumentIsPresent("all"))
                {
                    ForceOnAll(deviceType);
                    return;
                }

                int hostIndex;
                if (!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out hostIndex))
                {
                    // The host argument is described to the user here as a port range number.
                    System.Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                    return;
                }

                int portIndex;
                if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portIndex))
                {
                    ForceOnPort(hostIndex, portIndex, deviceType);
                }
                else
                {
                    ForceOnRange(hostIndex, deviceType);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Encountered an error forcing devices: {0}", ex.Message);
            }
        }

        private void ForceOnRange(int hostIndex, string deviceType)
        {
            // The location is resolved before the settings, so an unknown host returns before the
            // device type is looked up.
            var hostRange = GetMadiPortRange(hostIndex);
            if (hostRange == null)
            {
                return;
            }

            var settings = GetDeviceSettings(deviceType);
            if(settings == null)
            {
                return;
            }

            foreach (var port in hostRange.PrimaryMadiPortDrivers)
            {
                // IndexOnHost is zero-based and shown one-based; for host 2, the port with
                // IndexOnHost 0 prints as "2.1".
                var location = string.Format("{0}.{1}", hostIndex, port.IndexOnHost + 1);
                // Unlike ForceOnAll, every port's outcome, success or failure, is printed.
                System.Console.WriteLine(DeviceManager.ForceDevice(settings, port.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, location);
            }
        }

        private void ForceOnPort(int hostIndex, int portIndex, string deviceType)
        {
            var hostPort = GetMadiPort(hostIndex, portIndex);
            if (hostPort == null)
            {
                return;
            }

            var settings = GetDeviceSettings(deviceType);
            if(settings == null)
            {
                return;
            }

            // The location reuses the typed indexes as they are, without the +1 offset used in
            // ForceOnRange.
            var location = string.Format("{0}.{1}", hostIndex, portIndex);
            System.Console.WriteLine(DeviceManager.ForceDevice(settings, hostPort.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, location);
        }

        private void ForceOnAll(string deviceType)
        {
            var settings = GetDeviceSettings(deviceType);
            if(settings == null)
            {
                return;
            }

            // The query is lazy: ForceDevice runs for each port only when the foreach below
            // enumerates it, and only ports where it returns false produce a location.
            var failedLocations = DeviceManager.MadiPortRangeDrivers
                .SelectMany(portRange => portRange.PrimaryMadiPortDrivers, (portRange, port) => new { portRange, port })
                .Where(item => !DeviceManager.ForceDevice(settings, item.port.GlobalIndex))
                .Select(item => string.Format("{0}.{1}", item.portRange.GlobalIndex + 1, item.port.IndexOnHost + 1));
            foreach (var location in failedLocations)
            {
                System.Console.WriteLine("Failed to force device on {0}.", location);
            }
        }
    } 
} 
