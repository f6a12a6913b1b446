/*
 * Gives offline-setup commands shared argument names and helpers that turn parsed arguments into
 * an offline device configuration or a Dante device driver. The driver lookup is captured from
 * DeviceDriverLookup.Instance when an instance is constructed. The configuration service arrives
 * later through MEF property injection, so the helpers work only once composition has filled
 * OfflineDevicesConfig. When a lookup fails, each helper prints a message and returns null, and
 * callers stop on null.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    /// Supplies information pertaining to an offline device configuration and a Dante device driver.
    /// </summary>
    internal abstract class OfflineSetupCommandBase
    {
        /// <summary>
        /// These are shared argument keys: subclasses declare arguments under these names and the
        /// helpers below read them back, so the two must agree.
        /// </summary>
        public const string UidArgument = "uid";

        public const string DeviceArgument = "device";

        readonly DeviceDriverLookup deviceDriverLookup;
        IConfiguresOfflineDevices offlineDevicesConfig;

        protected OfflineSetupCommandBase()
        {
            this.deviceDriverLookup=DeviceDriverLookup.Instance;
        }

        public DeviceDriverLookup DeviceDriverLookup
        {
            get
            {
                return this.deviceDriverLookup;
            }
        }

        /// <summary>
        /// MEF sets this through the private setter during composition, and it stays null until
        /// then.
        /// </summary>
        [Import] public IConfiguresOfflineDevices OfflineDevicesConfig 
        {
            get
            {
                return this.offlineDevicesConfig;
            }
            private set
            {
                this.offlineDevicesConfig=value;
            }
        }

        protected ISpecifiesOfflineDevice GetConfiguration(UserArgumentValues args)
        {
            int configUid;
            if(!args.GetInt32ValueForArgument(UidArgument,out configUid))
            {
                return null;
            }

            // An out-of-range value gets the same message as an unknown UID; for example, 70000
            // exceeds 65535 and is reported as failing to obtain a configuration.
            if(configUid<ushort.MinValue||configUid>ushort.MaxValue)
            {
                Console.WriteLine("Failed to obtain an offline device configuration for {0}.",configUid);
                return null;
            }

            // The UID has been checked to fit in 16 bits before the conversion.
            ISpecifiesOfflineDevice config=this.OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)configUid);
            if(config==null)
            {
                Console.WriteLine("Failed to obtain an offline device configuration for {0}.",configUid);
                return null;
            }

            return config;
        }

        protected DanteDeviceDriver GetDeviceDriver(UserArgumentValues args)
        {
            string name;
            if(!args.GetValueForArgument(DeviceArgument,out name))
            {
                return null;
            }

            DeviceDriverLookup lookup=this.DeviceDriverLookup;
            // Only the first driver returned is used, so a name matching several drivers resolves
            // to whichever one the lookup yields first.
            DanteDeviceDriver dev=lookup.GetDeviceDrivers(name,true).FirstOrDefault();

            if(dev==null)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a Dante device driver.",name);
                return null;
            }

            Console.WriteLine("Resolved \"{0}\" to {1}...",name,dev);
            return dev;
        }
    }
}
