/*
 * Prints the Dante drivers hosted by DevicesHost, optionally narrowed by a name fragment, as a
 * summary or in verbose form. The command is built once in BuildCmd, and OnInvoked reads its
 * arguments back by the same name constants.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>MEF component that provides a command to filter and print information on Dante drivers.</summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class DevicesSummaryCommand : IDeviceCommand
    {
        /// <summary>
        /// BuildCmd registers the arguments under these names, and OnInvoked reads them back with
        /// the same constants.
        /// </summary>
        private const string NameArgumentName = "name";
        private const string VerboseArgumentName = "verbose";

        /// <inheritdoc />
        public CmdBase BuildCmd() => new Cmd(
            name: "Devices",
            description: "Print information about Dante IO device drivers.",
            cmdArgsDelegate: OnInvoked,
            arguments: new Argument[] {
                new OptionalArgument(
                    description: "Optional device name fragment to filter results by (case insensitive).",
                    name: NameArgumentName),
                new SwitchArgument(
                    shortName: 'v',
                    name: VerboseArgumentName,
                    description: "Display verbose information about Dante IO devices instead of a basic summary.")
            });

        private void OnInvoked(UserArgumentValues args)
        {
            var drivers = DevicesHost.Instance.HostedDevices
                                             .OfType<DanteDeviceDriver>();
            // Both sides are lowercased, so the match ignores case; for example, fragment "Amp"
            // becomes "amp" and matches a device named "StageAmp-1".
            if (args.GetValueForArgument(NameArgumentName, out var nameFragment)) {
                var lowerNameFragment = nameFragment.ToLower();
                // Where is deferred, so nothing is filtered until ToArray runs.
                drivers = drivers.Where(dr => dr.Name.ToLower().Contains(lowerNameFragment));
            }

            // The array is built once, so the empty check and the printer see the same set of
            // drivers.
            var matchingDrivers = drivers.ToArray();
            if (matchingDrivers.Length == 0) {
                Console.WriteLine("No devices found.");
                return;
            }

            // Verbose output depends only on whether the switch is present.
            DanteDeviceDriversPrinter.Print(matchingDrivers, verbose: args.ArgumentIsPresent(VerboseArgumentName));
        }
    }
}
