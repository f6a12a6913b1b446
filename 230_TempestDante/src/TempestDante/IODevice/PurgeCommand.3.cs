/*
 * Defines the "Purge" command, which removes Dante devices from the local system through the
 * imported Purger. With a deviceName argument, it purges the devices matching that full or partial
 * name and prints the purger's report. Without one, it purges every device that is not online and
 * prints how many were removed.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Destruction;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Command for purging devices from the local machine.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class PurgeCommand : IDeviceCommand
    {
        public const string CommandName = "Purge";
        public const string CommandDescription = "Removes Dante devices that aren't online from the local system.";

        /// <summary>
        /// One static instance supplies both the argument passed to the command and the Name used
        /// to read its value back, so the two always agree.
        /// </summary>
        public static readonly OptionalArgument DeviceNameArgument = new OptionalArgument("deviceName",
            "Optional name of a device, which may be full or partial.");

        /// <summary>
        /// Set by MEF composition after construction; Execute uses it on every path.
        /// </summary>
        [Import]
        private Purger _purger;

        public PurgeCommand()
        {
        }

        public CmdBase BuildCmd()
        {
            return new Cmd(CommandName, CommandDescription, Execute, DeviceNameArgument);
        }

        private void Execute(UserArgumentValues arguments)
        {
            string deviceName;
            if (arguments.GetValueForArgument(DeviceNameArgument.Name, out deviceName))
            {
                PurgeByName(deviceName);
            }
            else
            {
                PurgeAllNotOnline();
            }
        }

        private void PurgeByName(string deviceName)
        {
            string devicesReport;
            // Success is judged by the returned count alone. The report string is printed only
            // when at least one device was purged.
            uint numberOfDevices = _purger.PurgeDevicesByName(deviceName, out devicesReport);
            if (numberOfDevices == 0)
            {
                Console.WriteLine("Failed to purge \"{0}\" from the system.", deviceName);
                return;
            }
            Console.WriteLine("Purged {0}.", devicesReport);
        }

        private void PurgeAllNotOnline()
        {
            int numberPurged = _purger.PurgeAllDevicesNotOnline();

            if (numberPurged == 0)
            {
                Console.WriteLine("No devices could be purged at the present time.");
            }
            else
            {
                // The plural is used only for counts above one: 1 prints "Purged 1 device." and 3
                // prints "Purged 3 devices."
                Console.WriteLine("Purged {0} device{1}.", numberPurged, numberPurged > 1 ? "s" : string.Empty);
            }
        }
    }
}
