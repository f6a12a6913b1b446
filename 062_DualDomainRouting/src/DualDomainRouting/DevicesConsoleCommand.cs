/*
 * Builds the Devices console command, which prints the configured DDR devices as a summary or,
 * with the -v/verbose switch, in verbose form. When no devices are configured it prints a message
 * instead.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace DualDomainRouting
{
    /// <summary>
    /// Console command listing the configured DDR devices.
    /// </summary>
    internal sealed class DevicesConsoleCommand
    {
        private const string VerboseSwitchName = "verbose";
        public DevicesConsoleCommand() { }
        /// <summary>
        /// A new Cmd is built on each read. The switch is later looked up by its long name,
        /// VerboseSwitchName.
        /// </summary>
        public CmdBase Devices => new Cmd(nameof(Devices), "List configured devices.", ListDevices, new SwitchArgument('v', VerboseSwitchName, "Display verbose information rather than a summary."));

        private void ListDevices(UserArgumentValues arguments)
        {
            var configuredDevices = ConfiguredDevicesReporter.ConfiguredDevices;
            if (configuredDevices.Count == 0)
            {
                Console.WriteLine(@"No DDR devices configured.");
                return;
            }

            DanteDeviceDriversPrinter.Print(configuredDevices, arguments.ArgumentIsPresent(VerboseSwitchName));
        }
    }
}
