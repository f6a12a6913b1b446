using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Represents the base type for builders of <see cref="IOfflineSetupCommand"/>
    /// instances, offering related services.
    /// </summary>
    abstract class OfflineSetupCommandBase
    {
        /// <summary>
        /// Argument names shared by the derived commands, so the lookups in the resolve helpers
        /// match the names those commands register.
        /// </summary>
        public const string UidArgumentName = "uid";
        public const string DeviceArgumentName = "device";

        /// <summary>
        /// Gets the object that provides <see cref="DanteDeviceDriver"/> object references.
        /// </summary>
        [Import]
        public DeviceDriverLookup DeviceDriverLookup
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component set that resolves <see cref="OfflineDeviceSettings"/> references
        /// to <see cref="ISpecifiesOfflineDevice"/> objects.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null when the argument is absent or unparsable, or when no configuration has
        /// that UID. Only the lookup failure prints a message here.
        /// </summary>
        protected ISpecifiesOfflineDevice ResolveOfflineDevice(UserArgumentValues arguments)
        {
            int uid;

            if (!arguments.GetInt32ValueForArgument(OfflineSetupCommandBase.UidArgumentName, out uid))
                return null;

            // The parsed int is cast to ushort only within its range, so a value such as 65537
            // finds no configuration rather than wrapping to 1.
            var offlineDevice = uid < ushort.MinValue || uid > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)uid);

            if (offlineDevice == null)
            {
                Console.WriteLine(
                    "Failed to obtain an offline device configuration for {0}.",
                    uid);

                return null;
            }

            return offlineDevice;
        }

        protected DanteDeviceDriver ResolveDeviceDriver(UserArgumentValues arguments)
        {
            string deviceName;

            if (!arguments.GetValueForArgument(OfflineSetupCommandBase.DeviceArgumentName, out deviceName))
                return null;

            // Only the first driver that matches the name is used. Further matches are ignored.
            var driver = DeviceDriverLookup
                .GetDeviceDrivers(deviceName, true)
                .FirstOrDefault();

            if (driver == null)
            {
                Console.WriteLine(
                    "Failed to resolve \"{0}\" to a Dante device driver.",
                    deviceName);

                return null;
            }

            // Echoes the resolved driver so the user can see which device a partial or ambiguous
            // name was matched to.
            Console.WriteLine("Resolved \"{0}\" to {1}...", deviceName, driver);
            return driver;
        }
    }
}
