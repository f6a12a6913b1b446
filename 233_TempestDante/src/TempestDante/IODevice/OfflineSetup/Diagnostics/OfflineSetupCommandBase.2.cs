/*
 * Shared base for offline setup commands, supplying their argument names and two helpers that turn
 * command arguments into objects. GetOfflineDevice resolves the uid argument to a configuration
 * through the MEF-imported OfflineDevicesConfig. GetDeviceDriver resolves the device argument
 * through the DeviceDriverLookup singleton captured at construction. Both helpers return null on
 * failure and print a message when a value was given but could not be resolved, so callers only
 * need to check for null.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal abstract class OfflineSetupCommandBase
    {
        public const string UidArgument = "uid";

        public const string DeviceArgument = "device";

        private readonly DeviceDriverLookup deviceDriverLookup;

        private IConfiguresOfflineDevices offlineDevicesConfig;

        protected OfflineSetupCommandBase()
        {
            deviceDriverLookup = DeviceDriverLookup.Instance;
        }

        public DeviceDriverLookup DeviceDriverLookup => deviceDriverLookup;

        /// <summary>
        /// MEF sets this through the private setter after construction, so it is still null inside
        /// the constructor and cannot be used there.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig
        {
            get => offlineDevicesConfig;
            private set
            {
                offlineDevicesConfig = value;
            }
        }

        /// <summary>
        /// Returns null without a message when the uid argument is missing or not an Int32.
        /// </summary>
        protected ISpecifiesOfflineDevice GetOfflineDevice(UserArgumentValues args)
        {
            if (!args.GetInt32ValueForArgument(UidArgument, out int i))
            {
                return null;
            }

            // As in the delete command, the Int32 is cast to ushort, so values outside 0..65535
            // are refused first.
            var result = i < ushort.MinValue || i > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)i);
            if (result == null)
            {
                Console.WriteLine("Failed to obtain an offline device configuration for {0}.", i);
                return null;
            }

            return result;
        }

        protected DanteDeviceDriver GetDeviceDriver(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(DeviceArgument, out string value))
            {
                return null;
            }
            // When the lookup yields several drivers, only the first one returned is used.
            var driver = DeviceDriverLookup.GetDeviceDrivers(value, true).FirstOrDefault();
            if (driver == null)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a Dante device driver.", value);
                return null;
            }
            Console.WriteLine("Resolved \"{0}\" to {1}...", value, driver);
            return driver;
        }
    }
}
