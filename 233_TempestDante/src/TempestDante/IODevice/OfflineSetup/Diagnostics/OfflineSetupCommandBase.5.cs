/*
 * Base class for the offline-setup commands that address a configuration by UID or a device by
 * name. It defines the shared argument names, captures the DeviceDriverLookup singleton at
 * construction, and receives IConfiguresOfflineDevices through a MEF property import. Its two
 * helpers parse an argument, resolve it, and return null after any failure so a caller's Execute
 * can simply return. The import is filled only after construction, so the helpers and
 * OfflineDevicesConfig are usable only once composition has finished.
 */
extern alias TempestDante_IODevice_OfflineSetup;

using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using TempestDante_IODevice_OfflineSetup::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal abstract class OfflineSetupCommandBase
    {
        /// <summary>
        /// Derived commands use these names both to declare their arguments and to read the values
        /// back, so they must match in both places.
        /// </summary>
        public const    string                           UidArgument = "uid";
        public const    string                           DeviceArgument  = "device";
        private readonly DeviceDriverLookup              deviceDriverLookup;
        /// <summary>
        /// Written only through the private setter of the imported property below.
        /// </summary>
        private          IConfiguresOfflineDevices offlineDevicesConfig;

        protected OfflineSetupCommandBase()
        {
            // Each instance keeps the lookup singleton it sees at construction time.
            deviceDriverLookup        = DeviceDriverLookup.Instance;
        }

        public DeviceDriverLookup DeviceDriverLookup
        {
            get { return deviceDriverLookup; }
        }

        /// <summary>
        /// As a property import, this is set after the constructor runs. It is therefore null
        /// inside any constructor.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig
        {
            get { return offlineDevicesConfig; }
            private set { offlineDevicesConfig = value; }
        }

        protected ISpecifiesOfflineDevice GetOfflineDevice(UserArgumentValues args)
        {
            int uid;

            // A missing or non-integer uid returns null without a message from this helper.
            if (!args.GetInt32ValueForArgument(UidArgument,
                                               out uid))
                return null;

            // Same int-to-ushort narrowing as the other UID commands; out-of-range input finds no
            // configuration rather than wrapping to another UID.
            ISpecifiesOfflineDevice ret = uid < ushort.MinValue || uid > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort) uid);

            // Reached both for an out-of-range UID and for a UID with no configuration. The
            // message shows the raw integer that was entered.
            if (ret == null)
            {
                Console.WriteLine("Failed to obtain an offline device configuration for {0}.",
                                  uid);
                return null;
            }

            return ret;
        }

        protected DanteDeviceDriver GetDeviceDriver(UserArgumentValues args)
        {
            string name;

            if (!args.GetValueForArgument(DeviceArgument,
                                          out name))
                return null;

            // When the lookup yields several drivers, the first one is taken. When it yields none,
            // FirstOrDefault gives null.
            DanteDeviceDriver ret = this.DeviceDriverLookup.GetDeviceDrivers(name, true).FirstOrDefault();

            if (ret == null)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a Dante device driver.",
                                  name);
                return null;
            }

            // On success, the resolved driver's string form is echoed before it is returned.
            Console.WriteLine("Resolved \"{0}\" to {1}...",
                              name,
                              ret);

            return ret;
        }
    }
}
