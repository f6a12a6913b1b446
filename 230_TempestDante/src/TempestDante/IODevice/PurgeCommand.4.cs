/*
 * Defines the "Purge" console command, which asks the imported Purger to remove Dante devices that
 * aren't online, either those matching a full or partial name or all of them, and reports the
 * result.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Destruction;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand))]
    internal sealed class PurgeCommand : PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand
    {
        public PurgeCommand() {}
        public const string firstKeywordsAndwrapperAvailable = "Purge";
        public const string colorHandleAndwrapperAvailable = "Removes Dante devices that aren't online from the local system.";
        public static readonly OptionalArgument logCacheAndwrapperAvailable = new OptionalArgument("deviceName", "Optional name of a device, which may be full or partial.");
        /// <summary>
        /// Filled by composition; the command handlers use it without a null check.
        /// </summary>
        [Import]
        private Purger purger;
        public CmdBase BuildCmd() => new Cmd(firstKeywordsAndwrapperAvailable, colorHandleAndwrapperAvailable, Purge, logCacheAndwrapperAvailable);
        private void Purge(UserArgumentValues args)
        {
            string deviceName;
            // With a name given only the by-name path runs; otherwise every device that isn't
            // online is a candidate.
            if (args.GetValueForArgument(logCacheAndwrapperAvailable.Name, out deviceName)) {
                PurgeByName(deviceName);
                return;
            }
            PurgeAllNotOnline();
        }
        private void PurgeByName(string deviceName)
        {
            string purgedNames;
            // A zero count means nothing was purged; otherwise purgedNames holds the text to
            // report.
            if (purger.PurgeDevicesByName(deviceName, out purgedNames) == 0u) {
                Console.WriteLine("Failed to purge \"{0}\" from the system.", deviceName);
                return;
            }
            Console.WriteLine("Purged {0}.", purgedNames);
        }
        private void PurgeAllNotOnline()
        {
            int count = purger.PurgeAllDevicesNotOnline();
            if (count == 0) {
                Console.WriteLine("No devices could be purged at the present time.");
                return;
            }
            // The plural suffix follows the count: 1 prints "Purged 1 device." and 3 prints
            // "Purged 3 devices.".
            Console.WriteLine("Purged {0} device{1}.", count, count > 1 ? "s" : string.Empty);
        }
    }
}
