/*
 * Shared base for the offline setup commands that need the configuration store or the device
 * lookup. MEF sets both imported properties after construction, so the helpers only work once
 * composition has finished. GetConfiguration and GetDriver each read one argument by the shared
 * names. On a failed lookup they print a message and return null, and callers stop on null.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using PRIRORA.CmdInterp;

    using UtilsLib;

    using Implementation;

    /// <summary>
    /// Implements properties that the standard command classes need.
    /// </summary>
    internal abstract class OfflineSetupCommandBase
    {
        /// <summary>
        /// Subclasses register their arguments under these names in BuildCmd, and the helpers read
        /// them back by the same names, so the two must match.
        /// </summary>
        public const string IdArgs = "uid";
        public const string DeviceUriArgs = "device";

        [Import]
        public DeviceDriverLookup DeviceDriverLookup { get; private set; }
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig { get; private set; }

        protected ISpecifiesOfflineDevice GetConfiguration(UserArgumentValues args)
        {
            if (!args.GetInt32ValueForArgument(IdArgs, out int uid))
                return null;

            // The argument is parsed as an int, but the store is keyed by ushort. For example,
            // 70000 is above 65535, so it yields null and the failure message without any lookup.
            // A missing or unparsable argument has already returned null above, with no message.
            var config = uid < ushort.MinValue || uid > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)uid);
            if (null == config)
            {
                Console.WriteLine("Failed to obtain an offline device configuration for {0}.", uid);
                return null;
            }

            return config;
        }

        protected DanteDeviceDriver GetDriver(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(DeviceUriArgs, out string descriptor))
                return null;

            // Only the first driver returned is used, and any further matches for the descriptor
            // are ignored.
            var driver = DeviceDriverLookup.GetDeviceDrivers(descriptor, true)
                .FirstOrDefault();
            if (driver == null)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a Dante device driver.", descriptor);
                return null;
            }

            Console.WriteLine("Resolved \"{0}\" to {1}...", descriptor, driver);
            return driver;
        }
    }
}
