/*
 * Holds state and argument helpers shared by the offline setup commands. Each command gets the
 * device driver lookup singleton at construction and an IConfiguresOfflineDevices through MEF
 * property import. GetConfiguration and GetDeviceDriver each turn one user argument into an
 * object, print a message when resolution fails, and return null so that handlers can stop early.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal abstract class OfflineSetupCommandBase
    {
        /// <summary>
        /// Derived commands use these names when they declare their MandatoryArguments, and the
        /// helpers below use the same names to read the values.
        /// </summary>
        public const string UidArgument = "uid";
        public const string DeviceArgument = "device";

        private readonly TempestDante.IODevice.DeviceDriverLookup deviceDriverLookup;

        protected OfflineSetupCommandBase()
        {
            // The lookup is read from its singleton Instance each time a command object is built.
            deviceDriverLookup = TempestDante.IODevice.DeviceDriverLookup.Instance;
        }

        public TempestDante.IODevice.DeviceDriverLookup DeviceDriverLookup => deviceDriverLookup;

        /// <summary>
        /// MEF sets this import after the constructor has run, so it is available in command
        /// handlers but not during construction.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig { get; private set; }

        protected ISpecifiesOfflineDevice GetConfiguration(UserArgumentValues args)
        {
            // If the uid can't be read, this returns null without a message of its own. An
            // in-range UID with no configuration prints the failure line.
            if (!args.GetInt32ValueForArgument(UidArgument, out int uid)) return null;

            // Values outside 0 to 65535 find no configuration rather than wrapping onto another UID.
            var configuration = uid < ushort.MinValue || uid > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)uid);

            if (configuration == null) Console.WriteLine("Failed to obtain an offline device configuration for {0}.", uid);

            return configuration;
        }

        protected TempestDante.IODevice.DanteDeviceDriver GetDeviceDriver(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(DeviceArgument, out string deviceName)) return null;

            // Only the first driver that GetDeviceDrivers yields is used, and any others are
            // ignored. The console shows which driver the name resolved to.
            var driver = DeviceDriverLookup.GetDeviceDrivers(deviceName, true).FirstOrDefault();

            if (driver == null) Console.WriteLine("Failed to resolve \"{0}\" to a Dante device driver.", deviceName);

            else Console.WriteLine("Resolved \"{0}\" to {1}...", deviceName, driver);

            return driver;
        }
    }
}
