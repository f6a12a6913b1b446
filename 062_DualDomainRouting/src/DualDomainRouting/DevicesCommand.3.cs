/*
 * Builds a "Devices" console command whose handler reads the configured device list. If the list
 * is empty, it prints a notice and stops; otherwise it hands the list to the driver printer,
 * passing whether the verbose switch was given.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using System;

namespace DualDomainRouting
{
    internal sealed class DevicesCommand
    {
        private const string VerboseSwitch = "verbose";

        public DevicesCommand()
        {
        }

        /// <summary>
        /// Each read of this property builds a new command object around the same handler and
        /// switch.
        /// </summary>
        public CmdBase Command => new Cmd("Devices", "List configured devices.",
                                            ListDevices,
                                            new SwitchArgument('v', VerboseSwitch, "Display verbose information rather than a summary."));

        private void ListDevices(UserArgumentValues args)
        {
            var devices = ConfiguredDevicesReporter.ConfiguredDevices;
            if (devices.Count == 0)
            {
                Console.WriteLine("No DDR devices configured.");
                return;
            }

            DanteDeviceDriversPrinter.Print(devices, args.ArgumentIsPresent(VerboseSwitch));
        }
    }
}
