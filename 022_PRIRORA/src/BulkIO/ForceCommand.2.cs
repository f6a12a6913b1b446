/*
 * Implements the FORCE console command, which creates a device driver of a named type on MADI
 * ports through DeviceManager.ForceDevice. Execute first requires the deviceType text and then
 * chooses a path: all ports of all ranges, one port, or every primary port of one host's range.
 * Each path resolves DeviceSettings from the type name through GetDeviceSettings and stops when it
 * is null. ForceAll uses a small ForceFilter object to carry the settings and this command into a
 * LINQ predicate, with ports paired to their range by QueueService.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;

namespace BulkIO
{
    [Export(typeof(CommandBase))]
    internal sealed class ForceCommand :
        CommandBase
    {
        /// <summary>
        /// Created in the constructor and returned by Cmd on every read.
        /// </summary>
        private readonly TreeNodeSerializer forceCmd;

        [ImportingConstructor]
        private ForceCommand()
        {
            const string name = "FORCE";
            const string description = "Forces instances of device drivers on I/O ports.";
            // The deviceType text is declared first, ahead of the shared host, port and all
            // arguments.
            forceCmd = new TreeNodeSerializer(name, description, Execute,
                                      new TextFileManager("deviceType",
                                                  "Type of device to configure (string - use \"supported\" switch to see valid input)."),
                                      OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
        }

        public override TreeNodeSerializer Cmd
        {
            get { return forceCmd; }
        }

        private void Execute(DriveInfo args)
        {
            try
            {
                string deviceTypeName;
                // The device type is checked before the all switch, so FORCE all without a type
                // forces nothing.
                bool hasDeviceType = args.UncheckMethod("deviceType", out deviceTypeName);

                if (!hasDeviceType)
                {
                    Console.WriteLine(
                        "You must specify the type of device in order to force an instance of the driver.");
                    return;
                }

                if (args.QuoteReference("all"))
                {
                    ForceAll(deviceTypeName);
                    return;
                }

                int hostNumber;
                // A host is needed unless all was given; the prompt calls it a port range number.
                if (!args.ExitActivator(OptionalHostArgument.Name, out hostNumber))
                {
                    Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                    return;
                }

                int portNumber;
                // A port selects ForcePort; without one, every primary port in the host's range is
                // forced.
                if (args.ExitActivator(OptionalPortArgument.Name, out portNumber))
                    ForcePort(hostNumber, portNumber, deviceTypeName);
                else
                    ForcePortRange(hostNumber, deviceTypeName);
            }
            catch (Exception e)
            {
                // Only the exception message is printed; ports forced before the failure are left
                // as they are.
                Console.WriteLine("Encountered an error forcing devices: {0}", e.Message);
            }
        }

        /// <summary>
        /// Looks up the settings once and null-checks the result as ForcePort does. Output shows
        /// the host number and the one-based port number.
        /// </summary>
        private void ForcePortRange(int hostNumber, string deviceTypeName)
        {
            MadiPortRangeDriver portRange = GetMadiPortRange(hostNumber);
            if (portRange == null)
                return;

            DeviceSettings deviceSettings = GetDeviceSettings(deviceTypeName);
            if (deviceSettings == null)
                return;

            foreach (PrimaryMadiPortDriver port in portRange.PrimaryMadiPortDrivers)
            {
                // The success or failure of each port is printed. For host 2, a port with
                // IndexOnHost 0 prints as 2.1.
                Console.WriteLine(DeviceManager.ForceDevice(
                    deviceSettings, port.GlobalIndex) ?
                    "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceTypeName,
                    string.Format("{0}.{1}", hostNumber, port.IndexOnHost + 1));
            }
        }

        private void ForcePort(int hostNumber, int portNumber, string deviceTypeName)
        {
            MainDspCorePrimaryMadiPortDriver port = GetMadiPort(hostNumber, portNumber);
            if (port == null)
                return;

            DeviceSettings deviceSettings = GetDeviceSettings(deviceTypeName);
            if (deviceSettings == null)
                return;

            string portReference = string.Format("{0}.{1}", hostNumber, portNumber);
            // The label repeats portNumber exactly as it was typed, while the force itself goes by
            // GlobalIndex.
            Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ?
                              "Forced {0} on {1}." : "Failed to force {0} on {1}.",
                              deviceTypeName, portReference);
        }

        private void ForceAll(string deviceTypeName)
        {
            var forceFilter = new ForceFilter();
            forceFilter.command = this;
            // Settings are resolved before the registry is read, so an unknown type returns before
            // any port is touched.
            forceFilter.deviceSettings = GetDeviceSettings(deviceTypeName);
            if (forceFilter.deviceSettings == null)
                return;

            MadiPortRangeDriversRegistry madiPortRanges = DeviceManager.MadiPortRangeDrivers;
            // The SelectMany result selector pairs each primary port with the range it came from,
            // so the failure message can name both. Where is lazy, so the forcing runs inside the
            // foreach below, one port at a time.
            var failedPorts = madiPortRanges
                .SelectMany(SelectPorts, CreatePortPair)
                .Where(forceFilter.FailsToForce);

            foreach (string name in failedPorts.Select(FormatPortName))
                Console.WriteLine(@"Failed to force device on {0}.", name);
        }

        private static string FormatPortName(QueueService<MadiPortRangeDriver, PrimaryMadiPortDriver> e)
        {
            // Numbers are one-based: a range with GlobalIndex 0 and a port with IndexOnHost 2 give
            // "1.3". The range part uses GlobalIndex, not the host number.
            return string.Format("{0}.{1}", e.portRange.GlobalIndex + 1, e.port.IndexOnHost + 1);
        }

        private static System.Collections.Generic.IEnumerable<PrimaryMadiPortDriver> SelectPorts(MadiPortRangeDriver portRange)
        {
            return portRange.PrimaryMadiPortDrivers;
        }

        private static QueueService<MadiPortRangeDriver, PrimaryMadiPortDriver> CreatePortPair(MadiPortRangeDriver portRange, PrimaryMadiPortDriver port)
        {
            return new QueueService<MadiPortRangeDriver, PrimaryMadiPortDriver>(portRange, port);
        }

        /// <summary>
        /// Carries the settings and the owning command into the Where predicate, because
        /// FailsToForce needs the instance DeviceManager.
        /// </summary>
        private sealed class ForceFilter
        {
            public DeviceSettings deviceSettings;
            public ForceCommand command;

            public bool FailsToForce(QueueService<MadiPortRangeDriver, PrimaryMadiPortDriver> entry)
            {
                // The predicate performs the force, so it returns true, meaning the port is
                // listed, only when ForceDevice reports false.
                return !this.command.DeviceManager.ForceDevice(this.deviceSettings, entry.port.GlobalIndex);
            }
        }
    }

}
