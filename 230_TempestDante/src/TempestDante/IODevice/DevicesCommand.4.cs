/*
 * Defines the "Devices" console command, which lists the hosted Dante device drivers, optionally
 * filtered by a case-insensitive name fragment, and prints them as a summary or in verbose form.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand))]
    internal sealed class DevicesCommand : PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand
    {
        public DevicesCommand() {}
        private const string NameArgument = "name";
        private const string VerboseArgument = "verbose";
        /// <summary>
        /// The verbose switch is reachable as -v or by its name; PrintDevices only tests whether it
        /// is present.
        /// </summary>
        public CmdBase BuildCmd() => new Cmd("Devices", "Print information about Dante IO device drivers.", PrintDevices, new OptionalArgument(NameArgument, "Optional device name fragment to filter results by (case insensitive).")
        
        , new SwitchArgument('v', VerboseArgument, "Display verbose information about Dante IO devices instead of a basic summary."));
        private void PrintDevices(UserArgumentValues args)
        {
            System.Collections.Generic.IEnumerable<DanteDeviceDriver> devices = DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>();
            string nameFragment;
            if (args.GetValueForArgument(NameArgument, out nameFragment)) {
                // Both sides are lowered with the current culture before the substring test, so
                // "amp" matches "Stage AMP 2".
                string lowerFragment = nameFragment.ToLower();
                devices = devices.Where(device => device.Name.ToLower().Contains(lowerFragment));
            }
            // Materialised once so the empty check and the printer see the same filtered set.
            DanteDeviceDriver[] found = devices.ToArray();
            if (found.Length == 0) {
                Console.WriteLine("No devices found.");
                return;
            }
            DanteDeviceDriversPrinter.Print(found, args.ArgumentIsPresent(VerboseArgument));
        }
    }
}
