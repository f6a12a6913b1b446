/*
 * Defines the "Devices" console command, which prints the hosted Dante device drivers. Execute
 * keeps only DanteDeviceDriver instances. If a name argument is given, it narrows them to names
 * containing it, ignoring case. It then prints the matches through DanteDeviceDriversPrinter, in
 * verbose form when the switch is present, or reports that none were found.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Shows information about Dante IO device drivers.
    /// </summary>
    [Export(typeof (IDeviceCommand))]
    internal sealed class DevicesCommand : IDeviceCommand
    {
        /// <summary>
        /// The argument definitions and the lookups in Execute share these names, so they must stay
        /// identical.
        /// </summary>
        private const string NameArgumentName = "name";
        private const string VerboseArgumentName = "verbose";
        private readonly DevicesHost devicesHost;

        [ImportingConstructor]
        private DevicesCommand(DevicesHost devicesHost)
        {
            this.devicesHost = devicesHost;
        }

        public CmdBase BuildCmd()
        {
            return new Cmd(
                "Devices",
                "Print information about Dante IO device drivers.",
                Execute,
                new OptionalArgument(NameArgumentName, "Optional device name fragment to filter results by (case insensitive)."),
                new SwitchArgument('v', VerboseArgumentName, "Display verbose information about Dante IO devices instead of a basic summary.")
                );
        }

        private void Execute(UserArgumentValues arguments)
        {
            // Hosted devices that are not DanteDeviceDriver are left out.
            var devices = devicesHost.HostedDevices.OfType<DanteDeviceDriver>();
            string nameFilter;

            if (arguments.GetValueForArgument(NameArgumentName, out nameFilter))
            {
                // The filter is lowered once, outside the lambda. For example, the filter "MIC"
                // matches the device "Stage Mic 1", since both sides are lowered.
                var lowerNameFilter = nameFilter.ToLower();

                devices = devices.Where(device => device.Name.ToLower().Contains(lowerNameFilter));
            }

            // Materializing once means the empty check and the printing use the same single pass
            // over the filter.
            var matches = devices.ToArray();

            if (matches.Length == 0)
            {
                Console.WriteLine("No devices found.");
            }
            else
            {
                // Verbose output depends only on whether the switch is present.
                DanteDeviceDriversPrinter.Print(matches, arguments.ArgumentIsPresent(VerboseArgumentName));
            }
        }
    }
}
