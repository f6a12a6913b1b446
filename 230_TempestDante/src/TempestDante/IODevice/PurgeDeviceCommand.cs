/*
 * Console command named Purge, exported as IDeviceCommand, that removes devices that are not
 * online by calling an imported Purger. BuildCmd wires Execute and the optional deviceName
 * argument into a Cmd. Execute purges by name when the argument was given and otherwise purges
 * every device that is not online. Each path prints its outcome to the console.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Destruction;

    [Export(typeof (IDeviceCommand))]
    internal sealed class PurgeDeviceCommand : IDeviceCommand
    {
        #region Fields

        public const string CommandName = "Purge";

        public const string CommandDescription =
            "Removes Dante devices that aren't online from the local system.";

        /// <summary>
        /// MEF supplies this field after construction, so it is available when Execute runs but not
        /// inside the constructor.
        /// </summary>
        [Import]
        private PRIRORA.TempestDante.IODevice.Destruction.Purger purger;

        public static readonly OptionalArgument DeviceNameArgument = new OptionalArgument("deviceName",
            "Optional name of a device, which may be full or partial.");

        #endregion

        public PurgeDeviceCommand()
        {
        }

        #region IDeviceCommand Members

        public CmdBase BuildCmd()
        {
            return new Cmd(CommandName,
                CommandDescription,
                Execute,
                DeviceNameArgument);
        }

        #endregion

        private void Execute(UserArgumentValues userArgumentValues)
        {
            string outDeviceName;
            // When GetValueForArgument returns false, meaning no deviceName was given, the
            // purge-all path is taken.
            if (!userArgumentValues.GetValueForArgument(DeviceNameArgument.Name, out outDeviceName))
            {
                PurgeAllDevicesNotOnline();
            }
            else
            {
                PurgeDevicesByName(outDeviceName);
            }
        }

        private void PurgeDevicesByName(string deviceName)
        {
            string outDeviceName;
            // The count decides success. Zero prints the requested name as a failure, and any
            // other count prints the name the purger reports through outDeviceName.
            uint purgedCount = purger.PurgeDevicesByName(deviceName, out outDeviceName);
            if (purgedCount == 0)
            {
                Console.WriteLine("Failed to purge \"{0}\" from the system.",
                    deviceName);
            }
            else
            {
                Console.WriteLine("Purged {0}.", outDeviceName);
            }
        }

        private void PurgeAllDevicesNotOnline()
        {
            int num = purger.PurgeAllDevicesNotOnline();
            if (num == 0)
            {
                Console.WriteLine("No devices could be purged at the present time.");
                return;
            }
            // The plural ending is added only for counts above one: 1 gives "Purged 1 device." and
            // 3 gives "Purged 3 devices.".
            Console.WriteLine("Purged {0} device{1}.", num,
                num > 1 ? "s" : string.Empty);
        }
    }
}
