/*
 * Adds a "Devices" command to the command interpreter that lists the DDR devices held by the
 * injected reporter. Running it reads the device collection, prints a notice and stops when the
 * collection is empty, and otherwise hands the devices to the printer. A 'v'/verbose switch
 * chooses detailed output over a summary.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace DualDomainRouting.Diagnostics
{
    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeploymentOptions : ICommand
    {
        private const string VerboseArgumentName = "verbose";

        private readonly ConfiguredDevicesReporter devicesReporter;

        [ImportingConstructor]
        private DeploymentOptions(ConfiguredDevicesReporter devicesReporter)
        {
            this.devicesReporter = devicesReporter;
        }

        public CmdBase Cmd
        {
            get
            {
                // A new command object is built on every read of this property, each bound to the
                // same Execute handler.
                return new Cmd("Devices", "List configured devices.", Execute,
                               new SwitchArgument('v', VerboseArgumentName,
                                                  "Display verbose information rather than a summary."));
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            var devices = devicesReporter.ConfiguredDevices;

            // With no devices the printer is never called, so it never receives an empty
            // collection.
            if (devices.Count == 0)
            {
                Console.WriteLine("No DDR devices configured.");

                return;
            }

            // The verbose flag is true only when the switch was given on the command line.
            DanteDeviceDriversPrinter.Print(devices, arguments.ArgumentIsPresent(VerboseArgumentName));
        }
    }
}
