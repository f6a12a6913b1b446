/*
 * Exposes a console command named Devices that lists configured devices from a static reporter, as
 * a summary by default or in detail with the verbose switch, and prints a fixed message instead
 * when none are configured.
 */
namespace DualDomainRouting
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using System;

    internal sealed class PluginQueueSymbolSite
    {
        /// <summary>
        /// The switch is declared and later tested under this one name, so both uses stay in step.
        /// </summary>
        private const string OptionVerboseSwitchName = "verbose";

        public PluginQueueSymbolSite()
        {
        }

        public CmdBase SaveStream => new Cmd("Devices", "List configured devices.", new CmdArgsDelegate(ListDevices), new Argument[]
                {
                    new SwitchArgument('v', OptionVerboseSwitchName, "Display verbose information rather than a summary.", Array.Empty<object>())
                });

        private void ListDevices(UserArgumentValues arguments)
        {
            var configuredDevices = ConfiguredDevicesReporter.ConfiguredDevices;

            // An empty collection bypasses the printer entirely.
            if (configuredDevices.Count == 0)
            {
                Console.WriteLine("No DDR devices configured.");
            }
            else
            {
                // Detailed output is chosen only when the switch named verbose is present in the
                // parsed arguments.
                DanteDeviceDriversPrinter.Print(configuredDevices, arguments.ArgumentIsPresent(OptionVerboseSwitchName));
            }
        }
    }
}
