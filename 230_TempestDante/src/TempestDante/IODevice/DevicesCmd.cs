/*
 * Defines the "Devices" console command, which lists hosted Dante device drivers. It can filter
 * them by a case-insensitive name fragment and prints them in verbose or summary form.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Diagnostics;

    [Export(typeof(IDeviceCommand))]
    sealed class DevicesCmd : IDeviceCommand
    {
        private const string NameArgument = "name";
        private const string VerboseArgument = "verbose";

        public DevicesCmd()
        {
        }

        public CmdBase BuildCmd()
        {
            return new Cmd("Devices",
                "Print information about Dante IO device drivers.",
                this.Execute,
                new Argument[]
                {
                    new OptionalArgument(NameArgument, 
                        "Optional device name fragment to filter results by (case insensitive).")
                    ,new SwitchArgument('v', VerboseArgument, "Display verbose information " + 
                        "about Dante IO devices instead of a basic summary.")
                });
        }

        private void Execute(UserArgumentValues values)
        {
            // OfType skips hosted drivers that are not Dante drivers.
            var devices = from device in DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>() select device;

            String name;
            if (values.GetValueForArgument(NameArgument, out name))
            {
                // Both sides are lowercased, so "amp" matches "Stage AMP 1". The query stays
                // deferred until ToArray.
                devices = from device in devices
                          where device.Name.ToLower().Contains(name.ToLower())
                          select device;
            }

            // The array is built once, so the empty check and the printer see the same set.
            DanteDeviceDriver[] devicesMethod = devices.ToArray();
            if (devicesMethod.Length == 0)
            {
                System.Console.WriteLine("No devices found.");
                return;
            }

            // Print array of matched devices
            DanteDeviceDriversPrinter.Print(devicesMethod, values.ArgumentIsPresent(VerboseArgument));
        }
    }
}
