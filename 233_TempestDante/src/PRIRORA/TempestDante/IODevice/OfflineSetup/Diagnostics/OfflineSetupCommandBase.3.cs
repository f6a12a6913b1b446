/*
 * Shared base class for the offline setup commands. It holds the argument names, the driver lookup
 * singleton and the MEF-imported configuration service. Two helpers turn user arguments into
 * objects. GetOfflineDevice maps a UID to an offline configuration, and GetDeviceDriver maps a
 * device name to the first matching Dante driver. When resolution fails, each helper prints a
 * message where the code has one and returns null, so a calling command only needs a null check
 * before returning.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal abstract class OfflineSetupCommandBase
    {
        /// <summary>
        /// Derived commands use these names both when declaring arguments and when reading them
        /// back.
        /// </summary>
        public const string UidArgument = "uid";
        public const string DeviceArgument = "device";

        private readonly DeviceDriverLookup deviceDriverLookup;

        private IConfiguresOfflineDevices offlineDevicesConfig;

        protected OfflineSetupCommandBase() {
            // The lookup instance is captured once at construction and reused for every
            // resolution.
            deviceDriverLookup = DeviceDriverLookup.Instance;
        }

        public DeviceDriverLookup DeviceDriverLookup {
            get {
                return deviceDriverLookup;
            }
        }

        /// <summary>
        /// MEF sets this import after the constructor has run, so the value is not available inside
        /// constructors.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig {
            get {
                return offlineDevicesConfig;
            }
            private set {
                offlineDevicesConfig = value;
            }
        }

        protected ISpecifiesOfflineDevice GetOfflineDevice( UserArgumentValues arguments ) {
            int uid;

            // A missing or unparsable UID returns null without any message.
            if( !arguments.GetInt32ValueForArgument( OfflineSetupCommandBase.UidArgument, out uid ) )
                return null;

            // An out-of-range UID resolves to no configuration rather than being narrowed onto an
            // unrelated one.
            ISpecifiesOfflineDevice deviceDriver = uid < ushort.MinValue || uid > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration( (ushort) uid );

            // One message serves both an out-of-range UID and an unknown configuration.
            if( deviceDriver == null ) {
                Console.WriteLine( "Failed to obtain an offline device configuration for {0}.", uid );
                return null;
            }

            return deviceDriver;
        }

        protected DanteDeviceDriver GetDeviceDriver( UserArgumentValues arguments ) {
            string deviceName;

            if( !arguments.GetValueForArgument( OfflineSetupCommandBase.DeviceArgument, out deviceName ) )
                return null;

            // When several drivers match the name, only the first is used; FirstOrDefault gives
            // null when none match.
            DanteDeviceDriver deviceDriver = DeviceDriverLookup.GetDeviceDrivers( deviceName, true ).FirstOrDefault();

            if( deviceDriver == null ) {
                Console.WriteLine( "Failed to resolve \"{0}\" to a Dante device driver.", deviceName );
                return null;
            }

            // Printed before the caller goes on, so the user sees which driver the name resolved
            // to.
            Console.WriteLine( "Resolved \"{0}\" to {1}...", deviceName, deviceDriver );

            return deviceDriver;
        }
    }
}
