/*
 * Implements the Devices diagnostic command, which lists browsed devices after optional filtering.
 * ListDevices starts from either the valid or the invalidated device set. It narrows that set by a
 * name substring, a device ID substring and Dante-enabled status, then sorts by name and hands the
 * array to DevicesPrinter. The filters are chained LINQ queries, so none of them runs until
 * ToArray at the end.
 */
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
    internal class DevicesCommand : PRIRORA.DanteDotNet.Diagnostics.Browsing.Command
    {
        private const string DeviceArg = "name";
        private const string DeviceIdArg = "deviceId";
        private const string AllSwitch = "all";
        private const string VerboseSwitch = "verbose";
        private const string InvalidatedSwitch = "invalidated";

        public DevicesCommand()
        {
        }

        /// <summary>
        /// A new Cmd is built on every read. Its argument names are the constants above, which
        /// ListDevices uses to look the values up.
        /// </summary>
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("Devices", "Print information about devices discovered on the Dante network",
                    ListDevices,
                    new PRIRORA.CmdInterp.OptionalArgument(DeviceArg, "Partial or whole device name to filter by (case insensitive)."),
                    new PRIRORA.CmdInterp.SwitchValueArgument('d', DeviceIdArg, "Partial or whole device ID to filter by (case insensitive on hex characters)."),
                    new PRIRORA.CmdInterp.SwitchArgument('a', AllSwitch, "All devices (not just Dante-enabled)."),
                    new PRIRORA.CmdInterp.SwitchArgument('v', VerboseSwitch, "Display verbose information about devices."),
                    new PRIRORA.CmdInterp.SwitchArgument('i', InvalidatedSwitch, "Invalidated devices, i.e. once valid but since reported missing by the browser."));
            }
        }

        private void ListDevices(PRIRORA.CmdInterp.UserArgumentValues args)
        {
            IEnumerable<Device> devices;

            // The -i switch only swaps the source set. The later filters still apply, so
            // invalidated devices that are not Dante-enabled stay hidden unless -a is also given.
            if (args.ArgumentIsPresent(InvalidatedSwitch))
            {
                Console.WriteLine("Filtering by invalidation status.");
                devices = Device.GetAllInvalidatedDevices();
            }
            else
            {
                devices = Device.GetAllValidDevices();
            }

            if (args.GetValueForArgument(DeviceArg, out string deviceNameSubStr))
            {
                // Lower-casing both the filter and each name makes the match case-insensitive. For
                // example, "Stage" becomes "stage" and matches "STAGEBOX-01".
                deviceNameSubStr = deviceNameSubStr.ToLower();
                Console.WriteLine("Filtering by device name \"{0}\".", deviceNameSubStr);
                devices = devices.Where(p => p.Name.ToLower().Contains(deviceNameSubStr));
            }

            if (args.GetValueForArgument(DeviceIdArg, out string deviceIdSubStr))
            {
                deviceIdSubStr = deviceIdSubStr.ToLower();
                Console.WriteLine("Filtering by partial device ID \"{0}\".", deviceIdSubStr);
                devices = devices.Where(p =>
                {
                    // A device whose ID comes back null is left out of the ID filter's result.
                    DeviceId id = p.SafelyGetDeviceId();
                    return id != null && id.ToString().ToLower().Contains(deviceIdSubStr);
                });
            }

            if (!args.ArgumentIsPresent(AllSwitch)) devices = devices.Where(p => p.IsDanteEnabled);

            bool verbose = args.ArgumentIsPresent(VerboseSwitch);

            DevicesPrinter.PrintDevices(devices.OrderBy(p => p.Name, NaturalSortComparer.Ascending).ToArray(), verbose);
        }
    }
}
