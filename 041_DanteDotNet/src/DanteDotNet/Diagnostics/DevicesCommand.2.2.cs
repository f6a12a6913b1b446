/*
 * Builds the Devices console command and, when it runs, narrows the browser's device list step by
 * step. It first picks either valid or invalidated devices, then applies the optional name and
 * device ID substring filters. Unless the all switch is given, it keeps only Dante-enabled
 * devices. The filters are chained lazily with Where, so nothing is evaluated until the sorted
 * array is built for DevicesPrinter.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteDotNet.Browsing;
    using SolteRen;
    using SolteRen.Browsing;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.Browsing;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A command to print information about devices on the Dante network.
    /// </summary>
    internal class DevicesCommand : Command
    {
        private const string NameArg = "name";
        private const string DeviceIdArg = "deviceId";
        private const string AllArg = "all";
        private const string VerboseArg = "verbose";
        private const string InvalidatedArg = "invalidated";

        public override Cmd Cmd
        {
            get
            {
                // A new Cmd is built on each read, and ShowDevices looks up the parsed values by
                // the constant names above, so a renamed constant must stay the same in both
                // places.
                return new Cmd("Devices", "Print information about devices discovered on the Dante network", ShowDevices,
                    new OptionalArgument(NameArg, "Partial or whole device name to filter by (case insensitive).", Array.Empty<object>()),
                    new SwitchValueArgument('d', DeviceIdArg, "Partial or whole device ID to filter by (case insensitive on hex characters).", Array.Empty<object>()),
                    new SwitchArgument('a', AllArg, "All devices (not just Dante-enabled).", Array.Empty<object>()),
                    new SwitchArgument('v', VerboseArg, "Display verbose information about devices.", Array.Empty<object>()),
                    new SwitchArgument('i', InvalidatedArg, "Invalidated devices, i.e. once valid but since reported missing by the browser.", Array.Empty<object>()));
            }
        }

        private void ShowDevices(UserArgumentValues args)
        {
            IEnumerable<Device> devices;
            // The invalidated switch chooses the source set instead of filtering it, so valid and
            // invalidated devices are never listed together.
            if (args.ArgumentIsPresent(InvalidatedArg))
            {
                Console.WriteLine("Filtering by invalidation status.");
                devices = Device.GetAllInvalidatedDevices();
            }
            else
            {
                devices = Device.GetAllValidDevices();
            }

            string name;
            if (args.GetValueForArgument(NameArg, out name))
            {
                // The filter text is lowercased once here, and each device name is lowercased in
                // Matches, which makes the substring test case-insensitive; for example "AmP"
                // becomes "amp" and matches a device named "Stage-Amp-2".
                var nameFilter = new NameFilter { Text = name.ToLower() };
                Console.WriteLine(@"Filtering by device name ""{0}"".", nameFilter.Text);
                devices = devices.Where(nameFilter.Matches);
            }

            string deviceId;
            if (args.GetValueForArgument(DeviceIdArg, out deviceId))
            {
                // Device ID strings are compared in lowercase on both sides, so hex letters typed
                // in either case match.
                var deviceIdFilter = new DeviceIdFilter { Text = deviceId.ToLower() };
                Console.WriteLine(@"Filtering by partial device ID ""{0}"".", deviceIdFilter.Text);
                devices = devices.Where(deviceIdFilter.Matches);
            }

            // Without the all switch, devices that are not Dante-enabled are dropped after the
            // name and ID filters have run.
            if (!args.ArgumentIsPresent(AllArg))
            {
                devices = devices.Where(v => v.IsDanteEnabled);
            }

            bool verbose = args.ArgumentIsPresent(VerboseArg);

            // ToArray makes the chained filters run once, ordering by device name with
            // NaturalSortComparer.Ascending, before the array and the verbose flag are handed to
            // the printer.
            DevicesPrinter.PrintDevices(devices.OrderBy(v => v.Name, NaturalSortComparer.Ascending).ToArray(), printVerbose: verbose);
        }

        /// <summary>
        /// Holds the lowercased filter text so that Matches can be passed to Where as a method
        /// group.
        /// </summary>
        private sealed class NameFilter
        {
            public string Text;

            internal bool Matches(Device device)
            {
                    return device.Name.ToLower().Contains(this.Text);
                }
        }

        private sealed class DeviceIdFilter
        {
            public string Text;

            internal bool Matches(Device device)
            {
                // When no ID comes back (null), the device does not match instead of throwing on
                // ToString.
                DeviceId id = device.SafelyGetDeviceId();

                return id != null && id.ToString().ToLower().Contains(this.Text);
            }
        }
    }
}
