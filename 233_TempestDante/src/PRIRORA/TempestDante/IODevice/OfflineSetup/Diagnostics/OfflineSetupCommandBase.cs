using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Base command type for commands that are going to be included in the offline setup
    /// diagnostic.
    /// </summary>
    internal abstract class OfflineSetupCommandBase
    {
        /// <summary>
        /// The keyword for the UID of an offline device configuration.
        /// </summary>
        public const string UidKeyword = "uid";

        /// <summary>
        /// The keyword for the device name.
        /// </summary>
        public const string DeviceKeyword = "device";

        /// <summary>
        /// The device driver lookup.
        /// </summary>
        private readonly DeviceDriverLookup deviceDriverLookup;

        /// <summary>
        /// The offline devices config.
        /// </summary>
        private IConfiguresOfflineDevices offlineDevicesConfig;

        /// <summary>
        /// Constructs the command base.
        /// </summary>
        protected OfflineSetupCommandBase()
        {
            deviceDriverLookup = DeviceDriverLookup.Instance;
        }

        /// <summary>
        /// The device driver lookup.
        /// </summary>
        public DeviceDriverLookup DeviceDriverLookup
        {
            get { return deviceDriverLookup; }
        }

        /// <summary>
        /// The offline device configuration source.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig
        {
            get { return offlineDevicesConfig; }
            private set { offlineDevicesConfig = value; }
        }

        /// <summary>
        /// Takes the <see cref="UserArgumentValues"/> and yields an
        /// <see cref="ISpecifiesOfflineDevice"/>, or <c>null</c>
        /// if none could be resolved.
        /// </summary>
        /// <param name="argumentValues">The argument values.</param>
        /// <returns>an instance or <c>null</c>.</returns>
        protected ISpecifiesOfflineDevice ResolveOfflineDeviceConfiguration(UserArgumentValues argumentValues)
        {
            // Shared by the commands that take a "uid" argument, so they all report a bad UID in
            // the same way.
            int num;
            // A missing or unparsable UID gives null with no message, so callers only need a null
            // check.
            if (!argumentValues.GetInt32ValueForArgument(UidKeyword, out num))
                return null;

            if (num < ushort.MinValue || num > ushort.MaxValue)
            {
                Console.WriteLine("Failed to obtain an offline device configuration for {0}.", num);
                return null;
            }

            // The integer from the command line is passed to the source as a ushort.
            var offlineDeviceConfiguration = OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort) num);
            // Null means no configuration exists for that UID; the message is written here so
            // callers can simply return.
            if (offlineDeviceConfiguration == null)
            {
                Console.WriteLine("Failed to obtain an offline device configuration for {0}.", num);
                return null;
            }

            return offlineDeviceConfiguration;
        }

        /// <summary>
        /// Takes the <see cref="UserArgumentValues"/> and yields a <see cref="DanteDeviceDriver"/> instance.
        /// </summary>
        /// <param name="argumentValues">The arguments values.</param>
        /// <returns>an instance or <c>null</c>.</returns>
        protected DanteDeviceDriver ResolveDeviceDriver(UserArgumentValues argumentValues)
        {
            // Shared by the commands that take a "device" argument; the name is matched through
            // the driver lookup.
            string d;
            if (!argumentValues.GetValueForArgument(DeviceKeyword, out d))
                return null;

            // When several drivers match the name, only the first one is used; later matches are
            // ignored.
            var deviceDriver =
                DeviceDriverLookup.GetDeviceDrivers(d, true).FirstOrDefault();
            if (deviceDriver == null)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a Dante device driver.", d);
                return null;
            }

            // The resolved driver is echoed so the user can see which device a partial name chose.
            Console.WriteLine("Resolved \"{0}\" to {1}...", d, deviceDriver);
            return deviceDriver;
        }
    }
}
