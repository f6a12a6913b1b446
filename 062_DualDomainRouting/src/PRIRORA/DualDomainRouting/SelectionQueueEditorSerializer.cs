/*
 * Builds the Devices console command, which lists the configured DDR devices as a summary or, with
 * the verbose switch, in detail.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.DualDomainRouting
{
    /// <summary>
    /// Responds to queries for information about the configured devices.
    /// </summary>
    internal sealed class SelectionQueueEditorSerializer
    {
        /// <summary>
        /// The long switch name is shared by the command definition and the lookup in PrintDevices,
        /// so both use the same text.
        /// </summary>
        private const string VerboseSwitchName = "verbose";

        public SelectionQueueEditorSerializer()
        {
        }

        /// <summary>
        /// <c>devices</c>
        /// </summary>
        public CmdBase ReplaceBuilder => new Cmd("Devices", "List configured devices.", this.PrintDevices, new SwitchArgument('v', VerboseSwitchName, "Display verbose information rather than a summary.") );

        private void PrintDevices(UserArgumentValues arguments)
        {
            var devices = ConfiguredDevicesReporter.ConfiguredDevices;

            // An empty device list prints a notice and skips the printer entirely.
            if (devices.Count == 0)
            {
                Console.WriteLine("No DDR devices configured.");
                return;
            }

            DanteDeviceDriversPrinter.Print(devices, arguments.ArgumentIsPresent(VerboseSwitchName));
        }
    }
}
