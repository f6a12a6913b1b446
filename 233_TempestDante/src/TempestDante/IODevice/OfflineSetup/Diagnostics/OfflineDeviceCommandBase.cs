/*
 * Supplies shared plumbing for the offline setup commands: the uid and device parameter names, two
 * MEF property imports, and helpers that turn command arguments into a configuration or a Dante
 * device driver. Each helper returns null when its argument is absent or cannot be resolved. A
 * failed lookup prints its own message, so callers only check for null and return.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;
    using System.Linq;

    internal abstract class OfflineDeviceCommandBase
    {
        public const string UidParameter = "uid";
        public const string DeviceParameter = "device";
        private DeviceDriverLookup deviceDriverLookup;
        private IConfiguresOfflineDevices offlineDevicesConfig;

        protected OfflineDeviceCommandBase()
        {
         
        }

        /// <summary>
        /// MEF fills this through the private setter after construction. It is therefore null
        /// inside derived constructors but set by the time composition has finished and a command
        /// runs.
        /// </summary>
        [Import]
        public DeviceDriverLookup DeviceDriverLookup
        {
            get
            {
                return deviceDriverLookup;
            }
            private set
            {
                deviceDriverLookup = value;
            }
        }

        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig
        {
            get
            {
                return offlineDevicesConfig;
            }
            private set
            {
                offlineDevicesConfig = value;
            }
        }

        protected ISpecifiesOfflineDevice ResolveConfiguration(IconDesigner scope)
        {
            int uid;
            if (!scope.DisconnectDialog(UidParameter, out uid))
            {
                return null;
            }

            // An out-of-range or negative UID such as 65537 finds no configuration rather than
            // being cast to ushort and looked up as 1.
            var configuration = uid < ushort.MinValue || uid > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)uid);

            if (configuration == null)
            {
                System.Console.WriteLine(
                    "Failed to obtain an offline device configuration for {0}.",
                    uid);
                return null;
            }
            return configuration;
        }

        protected DanteDeviceDriver ResolveDeviceDriver(IconDesigner scope)
        {
            string deviceName;
            if (!scope.QuoteOptions(DeviceParameter, out deviceName))
            {
                return null;
            }

            // If several drivers match the name, only the first is used; an empty result gives
            // null.
            var driver = DeviceDriverLookup.GetDeviceDrivers(deviceName, true).FirstOrDefault();


            if (driver == null)
            {
                System.Console.WriteLine(
                    "Failed to resolve \"{0}\" to a Dante device driver.",
                    deviceName);
                return null;
            }


            
            // This success line is printed before a caller goes on to read any further arguments,
            // so it still appears when a later step fails.
            System.Console.WriteLine(
                "Resolved \"{0}\" to {1}...",
                deviceName,
                driver);
            return driver;
        }
    }

}
