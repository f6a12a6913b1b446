/*
 * Defines the "Devices" command, which prints the Dante drivers currently hosted, optionally
 * filtered by name. Execute takes the host's devices that are DanteDeviceDriver and applies a
 * case-insensitive substring filter when a name is given. It then hands the result to
 * DanteDeviceDriversPrinter, together with the verbose flag from the -v switch.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Command for taking a snapshot of currently loaded Dante IO device drivers.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class DevicesCommand : IDeviceCommand
    {
        private const string NameArgumentName = "name";
        private const string VerboseArgumentName = "verbose";

        public DevicesCommand()
        {

        }

        public CmdBase BuildCmd()
        {
            Cmd cmd = new Cmd("Devices", "Print information about Dante IO device drivers.",
                Execute,
                new OptionalArgument(NameArgumentName, "Optional device name fragment to filter results by (case insensitive)."),
                new SwitchArgument('v', VerboseArgumentName, "Display verbose information about Dante IO devices instead of a basic summary."));

            return cmd;
        }

        private void Execute(UserArgumentValues arguments)
        {
            var deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>();

            string namePattern;
            // Both the pattern and each name are lowered with the current culture, so "mix"
            // matches "Mixer-1". With no name argument, every hosted Dante driver is kept.
            if (arguments.GetValueForArgument(NameArgumentName, out namePattern))
            {
                var namePatternLowered = namePattern.ToLower();
                deviceDrivers = deviceDrivers.Where(driver => driver.Name.ToLower().Contains(namePatternLowered));
            }

            // Materializing the query runs the filter once, so the empty check and the printer see
            // the same drivers.
            DanteDeviceDriver[] devicesToPrint = deviceDrivers.ToArray();
            if (devicesToPrint.Length == 0)
            {
                Console.WriteLine("No devices found.");
                return;
            }

            // Verbose output is chosen only by the switch's presence; it takes no value.
            DanteDeviceDriversPrinter.Print(devicesToPrint, arguments.ArgumentIsPresent(VerboseArgumentName));
        }
    }
}
