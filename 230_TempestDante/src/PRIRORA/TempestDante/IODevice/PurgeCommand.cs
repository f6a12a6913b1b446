/*
 * Defines the "Purge" console command. It takes an optional device name that may be full or
 * partial. With a name, it asks the purger to purge matching devices and prints the name the
 * purger reports. Without one, it purges all devices that are not online and prints the count. A
 * zero result prints a failure message in both cases.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Allows a user to purge Dante device drivers from the local system.
    /// </summary>
    [Export(typeof (IDeviceCommand))]
    internal sealed class PurgeCommand : IDeviceCommand
    {
        public const string CommandName = "Purge";
        public const string CommandDescription = "Removes Dante devices that aren't online from the local system.";

        /// <summary>
        /// The argument is a shared static instance whose Name is also used for the lookup in
        /// Execute, so the definition and the lookup cannot drift apart.
        /// </summary>
        public static readonly OptionalArgument DeviceNameArgument = new OptionalArgument(
            "deviceName", "Optional name of a device, which may be full or partial.");

        [Import]
        private Destruction.Purger purger;

        public CmdBase BuildCmd()
        {
            return new Cmd(CommandName, CommandDescription, Execute, DeviceNameArgument);
        }

        private void Execute(UserArgumentValues arguments)
        {
            string deviceName;

            // Only whether a value was supplied picks the branch, so the two purge modes never run
            // together.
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
            string purgedName;

            // A zero return means nothing was purged, and purgedName is printed only when the
            // count is non-zero.
            if (purger.PurgeDevicesByName(deviceName, out purgedName) == 0)
            {
                Console.WriteLine("Failed to purge \"{0}\" from the system.", deviceName);
            }
            else
            {
                Console.WriteLine("Purged {0}.", purgedName);
            }
        }

        private void PurgeAllNotOnline()
        {
            var purgedCount = purger.PurgeAllDevicesNotOnline();

            if (purgedCount == 0)
            {
                Console.WriteLine("No devices could be purged at the present time.");
            }
            else
            {
                // A count of 1 prints "Purged 1 device.", while 3 prints "Purged 3 devices.".
                Console.WriteLine("Purged {0} device{1}.", purgedCount, purgedCount > 1 ? "s" : string.Empty);
            }
        }
    }
}
