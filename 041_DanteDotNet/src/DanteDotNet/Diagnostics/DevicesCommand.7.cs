/*
 * Implements the Devices command: it takes the browser's valid or invalidated devices, narrows
 * them by optional name, device ID and Dante-enabled filters, and hands the result to
 * DevicesPrinter. The filters are chained LINQ Where calls, so nothing is enumerated until
 * ToArray, and each filter narrows the set left by the ones before it.
 */
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using System;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class DevicesCommand : Command
    {
        private const string NameArg = "name";
        private const string DeviceIdArg = "deviceId";
        private const string AllArg = "all";
        private const string VerboseArg = "verbose";
        private const string InvalidatedArg = "invalidated";

        public DevicesCommand()
        {
        }

        /// <summary>
        /// Builds a fresh Cmd on each get, binding Execute and declaring one optional positional
        /// name, the -d value switch, and the -a, -v and -i switches.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("Devices", "Print information about devices discovered on the Dante network", Execute
                    , new OptionalArgument(NameArg, "Partial or whole device name to filter by (case insensitive).")
                    , new SwitchValueArgument('d', DeviceIdArg, "Partial or whole device ID to filter by (case insensitive on hex characters).")
                    , new SwitchArgument('a', AllArg, "All devices (not just Dante-enabled).")
                    , new SwitchArgument('v', VerboseArg, "Display verbose information about devices.")
                    , new SwitchArgument('i', InvalidatedArg, "Invalidated devices, i.e. once valid but since reported missing by the browser.")
                            );
            }
        }

        private void Execute(UserArgumentValues values)
        {
            PRIRORA.DanteDotNet.Browsing.Browser browser = PRIRORA.DanteDotNet.Browsing.BrowserProvider.Instance.Browser;

            System.Collections.Generic.IEnumerable<Device> devices;

            // The -i switch replaces the starting set rather than filtering it, so the later
            // filters then apply to invalidated devices only.
            if (values.ArgumentIsPresent(InvalidatedArg))
            {
                Console.WriteLine("Filtering by invalidation status.");
                devices = browser.AllInvalidatedDevices;
            }
            else
            {
                devices = browser.AllValidDevices;
            }

            string tableName;

            if (values.GetValueForArgument(NameArg, out tableName))
            {
                tableName = tableName.ToLower();
                Console.WriteLine("Filtering by device name \"{0}\".", tableName);
                // Both sides are lowercased for a case-insensitive substring match; for example a
                // name filter of "Amp" becomes "amp" and matches a device named "Stage-AMP-2".
                devices = devices.Where(node => node.Name.ToLower().Contains(tableName));
            }

            string value;

            if (values.GetValueForArgument(DeviceIdArg, out value))
            {
                value = value.ToLower();
                Console.WriteLine("Filtering by partial device ID \"{0}\".", value);
                devices = devices.Where(node =>
                {
                    SolteRen.DeviceId deviceId = PRIRORA.DanteDotNet.Browsing.DeviceExtensions.SafelyGetDeviceId(node);

                    // Devices for which SafelyGetDeviceId gives null are dropped whenever an ID
                    // filter is given.
                    return deviceId != null && deviceId.ToString().ToLower().Contains(value);
                });
            }

            // Without -a, devices that are not Dante-enabled are removed last.
            if (!values.ArgumentIsPresent(AllArg))
                devices = devices.Where(node => node.IsDanteEnabled);

            bool setting = values.ArgumentIsPresent(VerboseArg);

            DevicesPrinter.PrintDevices(devices.ToArray(), setting);
        }
    }
}
