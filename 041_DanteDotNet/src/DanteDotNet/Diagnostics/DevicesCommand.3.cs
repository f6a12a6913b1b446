/*
 * Defines the "Devices" console command, which lists discovered devices. The Cmd property builds
 * the definition: an optional name filter, a device-ID switch with a value, and switches for all,
 * verbose and invalidated, with Execute as the handler. Execute starts from either the invalidated
 * or the valid device set. It then chains lazy Where filters for name, device ID and, unless "all"
 * is given, Dante-enabled status. Finally it sorts by name with NaturalSortComparer, turns the
 * result into an array and passes it to DevicesPrinter with the verbose flag.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.UtilsLib;

using SolteRen.Browsing;
#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    class DevicesCommand : Command
    {
        const string nameArg = "name";
        const string deviceIdArg = "deviceId";
        const string allArg = "all";
        const string verboseArg = "verbose";
        const string invalidatedArg = "invalidated";

        public DevicesCommand()
        {
        }

        /// <summary>
        /// A new Cmd is built each time this property is read.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "Devices",
                    "Print information about devices discovered on the Dante network",
                    Execute,
                    new OptionalArgument(nameArg, "Partial or whole device name to filter by (case insensitive)."),
                    new SwitchValueArgument('d', deviceIdArg, "Partial or whole device ID to filter by (case insensitive on hex characters)."),
                    new SwitchArgument('a', allArg, "All devices (not just Dante-enabled)."),
                    new SwitchArgument('v', verboseArg, "Display verbose information about devices."),
                    new SwitchArgument('i', invalidatedArg, "Invalidated devices, i.e. once valid but since reported missing by the browser."));
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            IEnumerable<Device> devices;

            if ( arguments.ArgumentIsPresent(invalidatedArg) )
            {
                Console.WriteLine("Filtering by invalidation status.");
                devices = Device.GetAllInvalidatedDevices();
            }
            else
            {
                devices = Device.GetAllValidDevices();
            }

            // Both the argument and each device name are lowercased, so "Stage" matches a device
            // named "BackStage-1". The echoed filter is shown in lowercase.
            if ( arguments.GetValueForArgument(nameArg, out string deviceName) )
            {
                deviceName = deviceName.ToLower();
                Console.WriteLine("Filtering by device name \"{0}\".", deviceName);
                devices = devices.Where(device => device.Name.ToLower().Contains(deviceName));
            }

            // Despite the variable name, Contains matches the text anywhere in the ID's string
            // form, not only at its start. Devices whose SafelyGetDeviceId returns null are
            // dropped rather than compared.
            if ( arguments.GetValueForArgument(deviceIdArg, out string deviceIdStart) )
            {
                deviceIdStart = deviceIdStart.ToLower();
                Console.WriteLine("Filtering by partial device ID \"{0}\".", deviceIdStart);
                devices = devices.Where(device =>
                {
                    var deviceId = device.SafelyGetDeviceId();
                    return deviceId != null && deviceId.ToString().ToLower().Contains(deviceIdStart);
                });
            }

            // By default only Dante-enabled devices are listed. The filters are ANDed, so their
            // order does not change which devices remain.
            if ( !arguments.ArgumentIsPresent(allArg) )
            {
                devices = devices.Where(device => device.IsDanteEnabled);
            }

            bool beVerbose = arguments.ArgumentIsPresent(verboseArg);

            // ToArray runs the whole deferred query once, so every filter is evaluated here,
            // before printing.
            DevicesPrinter.PrintDevices(
                devices.OrderBy(device => device.Name, NaturalSortComparer.Ascending).ToArray(),
                beVerbose);
        }
    }
}
