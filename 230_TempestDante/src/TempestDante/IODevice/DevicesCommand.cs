/*
 * Provides the Devices console command, which lists the Dante device drivers on the host. Execute
 * keeps only hosted devices that are DanteDeviceDriver. If a name fragment is given, it keeps
 * those whose name contains it, ignoring case. It then passes the matches to the printer along
 * with the verbose switch, or prints a message when none match.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IDeviceCommand))]
    internal sealed class DevicesCommand : IDeviceCommand
    {
        /// <summary>
        ///     Name of the argument for the optional device name filter.
        /// </summary>
        private const string NameArgumentName = @"name";

        /// <summary>
        ///     Name of the switch argument that indicates verbose information is expected.
        /// </summary>
        private const string VerboseArgumentName = @"verbose";

        public CmdBase BuildCmd()
        {
            return new Cmd(
                @"Devices",
                @"Print information about Dante IO device drivers.",
                Execute,
                new OptionalArgument(NameArgumentName,
                    @"Optional device name fragment to filter results by (case insensitive)."),
                new SwitchArgument('v', VerboseArgumentName,
                    @"Display verbose information about Dante IO devices instead of a basic summary."));
        }

        private void Execute(UserArgumentValues arguments)
        {
            var devices = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>();
            if (arguments.GetValueForArgument(NameArgumentName, out var nameFilter))
            {
                var fragment = nameFilter.ToLower();
                // Both sides are lower-cased with the current culture, so the fragment "MIX"
                // matches a device named "MainMixer". The filter is deferred until ToArray runs.
                devices = devices.Where(device => device.Name.ToLower().Contains(fragment));
            }

            // Materialising once lets the empty check and the printer work on the same set of
            // drivers.
            var matches = devices.ToArray();
            if (matches.Length == 0)
            {
                Console.WriteLine(@"No devices found.");
                return;
            }

            DanteDeviceDriversPrinter.Print(matches, arguments.ArgumentIsPresent(VerboseArgumentName));
        }
    }
}
