/*
 * Shared base for offline setup commands that work on a single configuration or device. It defines
 * the "uid" and "device" argument names and holds the DeviceDriverLookup instance. It also exposes
 * the configuration store, which MEF sets through a private setter. GetConfigurationFromArgs turns
 * the uid argument into a configuration, and GetDeviceDriverFromArgs turns the device argument
 * into a driver. Both print a reason and return null when they fail, so callers only need to check
 * for null.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal abstract class OfflineConfigurationCommandBase
    {
        public const string UidArg = "uid";
        public const string DeviceArg = "device";
        /// <summary>
        /// Taken from DeviceDriverLookup.Instance in the constructor, so every derived command uses
        /// the same lookup object.
        /// </summary>
        private readonly DeviceDriverLookup deviceDriverLookup;

        private IConfiguresOfflineDevices offlineDevicesConfig;

        protected OfflineConfigurationCommandBase()
        {
            deviceDriverLookup = DeviceDriverLookup.Instance;
        }

        public DeviceDriverLookup DeviceDriverLookup { get { return deviceDriverLookup; } }

        /// <summary>
        /// MEF sets this after construction, so it is null inside constructors and can be used only
        /// once composition has finished.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig
        {
            get { return offlineDevicesConfig; }
            private set { offlineDevicesConfig = value; }
        }

        protected ISpecifiesOfflineDevice GetConfigurationFromArgs(UserArgumentValues args)
        {
            int uid;
            // When parsing fails, this returns null without printing its own message.
            if (!args.GetInt32ValueForArgument(UidArg, out uid))
                return null;

            if (uid < ushort.MinValue || uid > ushort.MaxValue)
            {
                Console.WriteLine("Uid {0} is outside the range {1} to {2}.", uid, ushort.MinValue, ushort.MaxValue);
                return null;
            }

            // The range is checked above, so the int-to-ushort cast keeps the value.
            ISpecifiesOfflineDevice configuration = OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)uid);
            if (configuration == null)
            {
                Console.WriteLine("Failed to obtain an offline device configuration for {0}.", uid);
                return null;
            }
            return configuration;
        }

        protected TempestDante.IODevice.DanteDeviceDriver GetDeviceDriverFromArgs(UserArgumentValues args)
        {
            string d;
            if (!args.GetValueForArgument(DeviceArg, out d))
                return null;

            // If the name resolves to several drivers, only the first one returned is used.
            var e = System.Linq.Enumerable.FirstOrDefault(DeviceDriverLookup.GetDeviceDrivers(d, true));
            if (e == null)
            {
                System.Console.WriteLine("Failed to resolve \"{0}\" to a Dante device driver.", d);
                return null;
            }

            System.Console.WriteLine("Resolved \"{0}\" to {1}...", d, e);
            return e;
        }
    }
}
