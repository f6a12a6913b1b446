using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Platform;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Provides common helpers for command interpreter command builders.
    /// </summary>
    abstract internal class OfflineSetupCommandBase
    {
        /// <summary>
        /// Argument name for UID (<see cref="ISpecifiesOfflineDevice.Uid"/>).
        /// </summary>
        public const string uidName = "uid";

        /// <summary>
        /// Argument name for device.
        /// </summary>
        public const string deviceName = "device";

        /// <summary>
        /// Access to <see cref="DeviceDriverLookup"/> singleton.
        /// </summary>
        private readonly DeviceDriverLookup deviceDriverLookup;

        protected OfflineSetupCommandBase()
        {
            // The lookup is read once per instance at construction, so every command derived from
            // this base shares the same singleton.
            deviceDriverLookup = DeviceDriverLookup.Instance;
        }

        /// <summary>
        /// <see cref="DeviceDriverLookup"/> singleton.
        /// </summary>
        public DeviceDriverLookup DeviceDriverLookup => deviceDriverLookup;

        /// <summary>
        /// Access to <see cref="IConfiguresOfflineDevices"/> singleton.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig { get; private set; }

        /// <summary>
        /// Reads value of <see cref="uidName"/> argument and then invokes
        /// <see cref="IConfiguresOfflineDevices.GetOfflineDeviceConfiguration"/> to attempt to
        /// resolve a <see cref="ISpecifiesOfflineDevice"/> out of it.
        /// </summary>
        /// <param name="args">Argument values.</param>
        /// <returns>Result of querying <see cref="IConfiguresOfflineDevices"/>, which may be <c>null</c> in case of failure.</returns>
        protected ISpecifiesOfflineDevice ResolveOfflineDeviceConfiguration(UserArgumentValues args)
        {
            int deviceUID;
            // Missing or non-integer input returns null without a message; callers must treat null
            // as already reported or silent.
            if (!args.GetInt32ValueForArgument(uidName, out deviceUID))
                return null;

            // Out-of-range input resolves to no configuration rather than being wrapped by the
            // 16-bit cast onto a different UID.
            var offlineDeviceConfiguration = deviceUID < ushort.MinValue || deviceUID > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)deviceUID);
            if (offlineDeviceConfiguration == null)
            {
                Console.WriteLine($@"Failed to obtain an offline device configuration for {deviceUID}.");
                return null;
            }

            return offlineDeviceConfiguration;
        }

        /// <summary>
        /// Reads value of <see cref="deviceName"/> argument and then invokes
        /// <see cref="DeviceDriverLookup.GetDeviceDrivers"/> to attempt to
        /// resolve a <see cref="DanteDeviceDriver"/> out of it.
        /// </summary>
        /// <param name="args">Argument values.</param>
        /// <returns>Resolved value or <c>null</c> if failed to resolved.</returns>
        protected DanteDeviceDriver ResolveDeviceDriver(UserArgumentValues args)
        {
            string driverName;
            if (!args.GetValueForArgument(deviceName, out driverName))
                return null;

            // Only the first match is used, so a name matching several drivers silently picks
            // whichever the lookup returns first.
            var driver = DeviceDriverLookup.GetDeviceDrivers(driverName, true).FirstOrDefault();
            if (driver == null)
            {
                Console.WriteLine($@"Failed to resolve ""{driverName}"" to a Dante device driver.");
                return null;
            }

            // The resolved driver is echoed so the user can see which device a partial name
            // matched.
            Console.WriteLine($@"Resolved ""{driverName}"" to {driver}...");
            return driver;
        }
    }
}
