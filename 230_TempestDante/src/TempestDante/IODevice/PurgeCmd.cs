/*
 * Defines the "Purge" console command, which removes Dante devices that are not online. With a
 * name, it purges devices matching that full or partial name; with no name, it purges all devices
 * not online. The work is done by the imported Purger, and the command prints the result.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice.Destruction;
    using PRIRORA.TempestDante.IODevice.Diagnostics;

    [Export(typeof(IDeviceCommand))]
    sealed class PurgeCmd : IDeviceCommand
    {
        public const String CommandName = "Purge";
        public const String CommandDescription = "Removes Dante devices that aren't online from the local system.";
        /// <summary>
        /// The argument is static, so BuildCmd registers it and Execute reads its value through the
        /// same instance's Name.
        /// </summary>
        public static readonly OptionalArgument DeviceNameArgument = new OptionalArgument("deviceName", "Optional name of a device, which may be full or partial.");

		[Import]
        private Purger purger;

        public PurgeCmd()
        {
        }

        public CmdBase BuildCmd()
        {
            return new Cmd(CommandName,
                CommandDescription,
                this.Execute,
                new Argument[]
                {
                    DeviceNameArgument
                });
        }

        private void Execute(UserArgumentValues values)
        {
            String deviceName;
            // Whether a name was given decides between the by-name and the purge-all path.
            if (values.GetValueForArgument(DeviceNameArgument.Name, out deviceName))
            {
                this.PurgeByName(deviceName);
                return;
            }

            this.PurgeAllNotOnline();
        }

        private void PurgeByName(String deviceName)
        {
            String actualName;
            // The purger returns a count and the name it actually matched. A zero count counts as
            // failure, and the matched name is then not printed.
            UInt32 count = this.purger.PurgeDevicesByName(deviceName, out actualName);
            if (count == 0)
            {
                System.Console.WriteLine("Failed to purge \"{0}\" from the system.", deviceName);
                return;
            }

            System.Console.WriteLine("Purged {0}.", actualName);
        }

        private void PurgeAllNotOnline()
        {
            Int32 purgedCount = this.purger.PurgeAllDevicesNotOnline();
            if (purgedCount == 0)
            {
                System.Console.WriteLine("No devices could be purged at the present time.");
                return;
            }

            // Adds the plural suffix only above one: 1 gives "Purged 1 device.", 3 gives "Purged 3
            // devices."
            System.Console.WriteLine("Purged {0} device{1}.",  purgedCount, purgedCount > 1 ? "s" : String.Empty);
        }
    }
}
