using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.Diagnostics;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Exposes behaviour of the Dante Purger.
    /// </summary>
    /// <seealso cref="PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand" />
    [Export(typeof(IDeviceCommand))]
    internal sealed class PurgeCommand : IDeviceCommand
    {
        /// <summary>
        ///     Name of the command that requests a Dante device driver purge from the system.
        /// </summary>
        public const string CommandName = @"Purge";

        /// <summary>
        ///     Description of the purge command.
        /// </summary>
        public const string CommandDescription =
            @"Removes Dante devices that aren't online from the local system.";

        /// <summary>
        ///     Holds the instance of the purger.
        /// </summary>
        [Import]
        private Purger purger;

        /// <summary>
        ///     Name of the value argument that specifies the Dante device name to purge from the system.
        /// </summary>
        public static readonly OptionalArgument DeviceNameArgument = new OptionalArgument(@"deviceName",
            @"Optional name of a device, which may be full or partial.");

        /// <summary>
        /// The command takes one optional name; without it every device that is not online is
        /// purged.
        /// </summary>
        public CmdBase BuildCmd()
        {
            return new Cmd(
                CommandName,
                CommandDescription,
                Execute,
                DeviceNameArgument);
        }

        /// <summary>
        ///     How to execute the command.
        /// </summary>
        /// <param name="arguments"></param>
        private void Execute(UserArgumentValues arguments)
        {
            // Did the user supply a device name (they should). If not, purge all devices that are offline.
            if (arguments.GetValueForArgument(DeviceNameArgument.Name, out var deviceName))
            {
                PurgeByName(deviceName);
                return;
            }

            PurgeAllOffline();
        }

        private void PurgeByName(string deviceName)
        {
            // A zero count covers both no match and matches that are all still online.
            if (purger.PurgeDevicesByName(deviceName, out var resolvedName) == 0)
            {
                Console.WriteLine(@"Failed to purge ""{0}"" from the system.", deviceName);
                return;
            }

            // With several matches only the last resolved name is printed, not the count.
            Console.WriteLine(@"Purged {0}.", resolvedName);
        }

        private void PurgeAllOffline()
        {
            var purgedCount = purger.PurgeAllDevicesNotOnline();
            if (purgedCount == 0)
            {
                Console.WriteLine(@"No devices could be purged at the present time.");
            }
            else
            {
                // A count of 1 prints "device", any larger count adds "s".
                Console.WriteLine(@"Purged {0} device{1}.", purgedCount, purgedCount > 1 ? @"s" : string.Empty);
            }
        }
    }
}
