/*
 * Provides the "Devices" console command, which lists the configured DDR devices. The command
 * reads the reporter's device list when it runs. It prints a notice when the list is empty and
 * otherwise hands the list to the printer, switching between summary and verbose output.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace DualDomainRouting
{
    internal sealed class ConfiguredDevicesCommands
    {
        private const string VerboseSwitchName = "verbose";
        public ConfiguredDevicesCommands()
        {
        }

        /// <summary>
        /// Each read builds a new Cmd that carries a single switch, 'v' or "verbose", and is wired
        /// to ListDevices.
        /// </summary>
        public CmdBase DevicesCommand { get { return new Cmd("Devices", "List configured devices.", ListDevices, new SwitchArgument('v', VerboseSwitchName, "Display verbose information rather than a summary.")); } }

        private void ListDevices(UserArgumentValues arguments)
        {
            var devices = ConfiguredDevicesReporter.ConfiguredDevices;
            // An empty list returns early, so the printer is never called with zero devices.
            if (devices.Count == 0)
            {
                Console.WriteLine("No DDR devices configured.");
                return;
            }
            // The verbose switch only needs to be present; it takes no value.
            DanteDeviceDriversPrinter.Print(devices, arguments.ArgumentIsPresent(ConfiguredDevicesCommands.VerboseSwitchName));
        }
    }
}
