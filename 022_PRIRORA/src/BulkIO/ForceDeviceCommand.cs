/*
 * Implements the FORCE command, which forces a driver for a named device type onto one port, every
 * primary port of one range, or every primary port of every range. Execute picks the scope from
 * the arguments. Each helper then resolves the target, looks up device settings for the type and
 * calls DeviceManager.ForceDevice with each port's global index, printing the outcome. A helper
 * returns without forcing anything when the target or the settings lookup yields null, and
 * exceptions from any step are caught and printed.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace BulkIO
{
    /// <summary>
    /// Represents a command which allows for forcing device drivers.
    /// </summary>
    [Export(typeof(CommandBase))]
    sealed class ForceDeviceCommand: CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor]
        ForceDeviceCommand()
        {
            cmd = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", new CmdArgsDelegate(Execute), new Argument[]
            {
                new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input).", Array.Empty<object>()),
                OptionalHostArgument,
                OptionalPortArgument,
                SwitchAllArgument
            });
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
                // The device type is checked first because every scope needs it.
                if (!argumentValues.GetValueForArgument("deviceType", out string deviceType))
                {
                    Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
                    return;
                }

                // The all switch takes precedence, so any host or port given alongside it is
                // ignored.
                if (argumentValues.ArgumentIsPresent("all"))
                {
                    ForceDeviceOnAllPorts(deviceType);
                    return;
                }

                if (!argumentValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out int host))
                {
                    Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                    return;
                }

                // With a host but no port, the whole range is forced.
                if (argumentValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out int port))
                {
                    ForceDeviceOnPort(host, port, deviceType);
                }
                else
                {
                    ForceDeviceOnPortRange(host, deviceType);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error forcing devices: {0}", ex.Message);
            }
        }

        void ForceDeviceOnPortRange(int tdmPortIndex, string deviceType)
        {
            var tdmPortRange = GetMadiPortRange(tdmPortIndex);
            if (tdmPortRange is null)
            {
                return;
            }

            var deviceSettings = GetDeviceSettings(deviceType);
            if (deviceSettings is null)
            {
                return;
            }

            // Each port is reported as the range number given followed by its 1-based position on
            // the host; for example, range 2 and IndexOnHost 0 prints 2.1.
            foreach (var port in tdmPortRange.PrimaryMadiPortDrivers)
            {
                Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, string.Format("{0}.{1}", tdmPortIndex, port.IndexOnHost + 1));
            }
        }

        void ForceDeviceOnPort(int tdmPortIndex, int localPortIndex, string deviceType)
        {
            var madiPort = GetMadiPort(tdmPortIndex, localPortIndex);
            if (madiPort is null)
            {
                return;
            }

            var deviceSettings = GetDeviceSettings(deviceType);
            if (deviceSettings is null)
            {
                return;
            }

            // Here the port number is printed as the user typed it, not re-based.
            var name = string.Format("{0}.{1}", tdmPortIndex, localPortIndex);
            Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, madiPort.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, name);
        }

        void ForceDeviceOnAllPorts(string deviceType)
        {
            var deviceSettings = GetDeviceSettings(deviceType);
            if (deviceSettings is null)
            {
                return;
            }

            // The query is lazy: ForceDevice runs for each port only as the foreach below
            // enumerates it. Only ports where it returns false yield a label, built from the
            // 1-based range GlobalIndex and the 1-based IndexOnHost, so a failure on global range
            // 0 at host index 3 prints 1.4. Successes print nothing.
            var source = from bookmarkResolver in DeviceManager.MadiPortRangeDrivers.SelectMany(portRange => portRange.PrimaryMadiPortDrivers, (portRange, port) => new BookmarkResolver<MadiPortRangeDriver, PrimaryMadiPortDriver>(portRange, port)).Where(bookmarkResolver => !DeviceManager.ForceDevice(deviceSettings, bookmarkResolver.port.GlobalIndex))
                         select string.Format("{0}.{1}", bookmarkResolver.portRange.GlobalIndex + 1, bookmarkResolver.port.IndexOnHost + 1);
            foreach (var str in source)
            {
                Console.WriteLine("Failed to force device on {0}.", str);
            }
        }
    }
}
