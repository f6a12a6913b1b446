/*
 * Provides the "Devices" diagnostics command, which prints the hosted Dante device drivers.
 * BuildCmd binds an optional name-fragment argument and a verbose switch to PrintDevices.
 * PrintDevices filters the drivers by name, collects them, and hands them to
 * DanteDeviceDriversPrinter in either the summary or the verbose format.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IDeviceCommand))]
    sealed class DriveSetConditionInfo : IDeviceCommand
    {
        const string NameArgument = "name", VerboseArgument = "verbose";

        readonly DevicesHost devicesHost;

        [ImportingConstructor]
        DriveSetConditionInfo(DevicesHost host)
        {
            devicesHost = host;
        }

        public CmdBase BuildCmd()
        {
            return new Cmd("Devices", "Print information about Dante IO device drivers.", PrintDevices,
                          new OptionalArgument(DriveSetConditionInfo.NameArgument, "Optional device name fragment to filter results by (case insensitive)."),
                          new SwitchArgument('v', DriveSetConditionInfo.VerboseArgument, "Display verbose information about Dante IO devices instead of a basic summary."));
        }

        void PrintDevices(UserArgumentValues arguments)
        {

            // OfType drops every hosted driver that isn't a DanteDeviceDriver.
            var drivers = devicesHost.HostedDevices.OfType<DanteDeviceDriver>();


            if (arguments.GetValueForArgument(DriveSetConditionInfo.NameArgument, out string nameFragment))
            {
                // Both sides are lower-cased, so the fragment "AMP" matches a driver named
                // "MainAmp1".
                nameFragment = nameFragment.ToLower();
                drivers = drivers.Where(driver => driver.Name.ToLower().Contains(nameFragment));
            }

            // The query is materialised once, so the empty check and the printing see the same set
            // of drivers.
            var found = drivers.ToArray();
            

            // An empty result covers both no hosted Dante drivers and no name match.
            if (found.Length == 0)
            {
                Console.WriteLine("No devices found.");
                return;
            }

            DanteDeviceDriversPrinter.Print(found, arguments.ArgumentIsPresent(DriveSetConditionInfo.VerboseArgument));

        }

    }

}
