/*
 * Provides a console command that lists the configured DDR devices, either as a summary or in
 * verbose form. Reading Command builds a Cmd that binds ListDevices as its handler and declares a
 * switch with short name 'v'.
 */
namespace DualDomainRouting
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using System;
    using System.Collections.Generic;

    internal sealed class DevicesCommand
    {
        /// <summary>
        /// ListDevices looks up the switch by this same string, so the declaration and the lookup
        /// stay in step.
        /// </summary>
        private const string VerboseSwitchName = "verbose";

        public DevicesCommand() { }

        public CmdBase Command
        {
            get
            {
                return new Cmd("Devices",
                               "List configured devices.",
                               ListDevices,
                               new SwitchArgument('v', VerboseSwitchName, "Display verbose information rather than a summary.")
                               );
            }
        }

        private void ListDevices(UserArgumentValues arguments)
        {
            var devices = ConfiguredDevicesReporter.ConfiguredDevices;
            // With no devices, a message is printed and the printer is never called.
            if (devices.Count == 0)
            {
                Console.WriteLine("No DDR devices configured.");
                return;
            }

            // Verbose output is chosen only when the user gave the switch, otherwise the printer
            // gets false and prints a summary.
            DanteDeviceDriversPrinter.Print(devices,
                                            arguments.ArgumentIsPresent(DevicesCommand.VerboseSwitchName)
                                            );
        }
    }
}
