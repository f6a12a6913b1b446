/*
 * Provides the "Devices" console command, which prints the Dante device drivers held by
 * DevicesHost. An optional name fragment filters the drivers without regard to case. The -v switch
 * chooses verbose output over a basic summary.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IDeviceCommand))]
    sealed internal class RegistryServiceBuilderType : IDeviceCommand
    {
        private const string NameArgument = "name";
        private const string VerboseArgument = "verbose";
        private readonly DevicesHost devicesHost;
        [ImportingConstructor]
        private RegistryServiceBuilderType(DevicesHost host) => devicesHost = host;

        public CmdBase BuildCmd()
        {
            return new Cmd(
                "Devices",
                "Print information about Dante IO device drivers.",
                ShowDevices,
                new OptionalArgument(
                    NameArgument,
                    "Optional device name fragment to filter results by (case insensitive)."),
                new SwitchArgument(
                    'v',
                    VerboseArgument,
                    "Display verbose information about Dante IO devices instead of a basic summary."));
        }

        private void ShowDevices(UserArgumentValues arguments)
        {
            // OfType keeps only Dante device drivers, so other hosted drivers are never printed.
            IEnumerable<DanteDeviceDriver> devices = devicesHost.HostedDevices.OfType<DanteDeviceDriver>();
            if (arguments.GetValueForArgument(NameArgument, out string? nameFragment))
            {
                // Both the fragment and each name are lower-cased, so "MIC" matches "Stage-Mic-1".
                string lowerFragment = nameFragment.ToLower();
                devices = devices.Where(deviceDriver => deviceDriver.Name.ToLower().Contains(lowerFragment));
            }
            // The query is run once, so the empty check and the printer see the same drivers.
            DanteDeviceDriver[] matchingDevices = devices.ToArray();

            if (matchingDevices.Length is 0)
            {
                Console.WriteLine("No devices found.");
                return;
            }

            // Verbose output depends only on whether the switch was given.
            DanteDeviceDriversPrinter.Print(matchingDevices, arguments.ArgumentIsPresent(VerboseArgument));
        }
    }
}
