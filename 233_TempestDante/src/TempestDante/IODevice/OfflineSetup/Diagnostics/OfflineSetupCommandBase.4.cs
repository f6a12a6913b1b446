/*
 * Supplies shared plumbing for offline setup commands: the uid and device argument names, the
 * MEF-imported IConfiguresOfflineDevices and a device driver lookup. Derived commands call
 * GetConfigurationFromArguments and GetDeviceDriverFromArguments from their Execute methods. Each
 * helper returns null on failure and prints a message when the value was given but could not be
 * resolved, so callers only need to stop on null.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.CmdInterp;

    internal abstract class OfflineSetupCommandBase
    {
        public const String UidArgument = "uid";
        public const String DeviceArgument = "device";

        protected OfflineSetupCommandBase()
        {
            // The lookup is captured from DeviceDriverLookup.Instance once, when the command
            // object is constructed.
            deviceDriverLookup = DeviceDriverLookup.Instance;
        }

        /// <summary>
        /// MEF fills this property import after the constructor has run. It is therefore available
        /// to Execute but not inside the constructor.
        /// </summary>
        [ Import ]
        public IConfiguresOfflineDevices OfflineDevicesConfig { get; private set; }

        public DeviceDriverLookup DeviceDriverLookup => deviceDriverLookup;

        protected ISpecifiesOfflineDevice GetConfigurationFromArguments( UserArgumentValues arguments )
        {
            int uid;

            if ( !arguments.GetInt32ValueForArgument( UidArgument, out uid ))
            {
                return ( null );
            }

            // Out-of-range UIDs find no configuration rather than wrapping in the UInt16 cast.
            var offlineDeviceConfiguration = uid < UInt16.MinValue || uid > UInt16.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration(( UInt16 ) uid );

            if ( offlineDeviceConfiguration == null )
            {
                Console.WriteLine( "Failed to obtain an offline device configuration for {0}.", uid );
                return ( null );
            }

            return ( offlineDeviceConfiguration );
        }

        protected PRIRORA.TempestDante.IODevice.DanteDeviceDriver GetDeviceDriverFromArguments( UserArgumentValues arguments )
        {
            String deviceName;

            if ( !arguments.GetValueForArgument( DeviceArgument, out deviceName ))
            {
                return ( null );
            }

            // When several drivers match the name, only the first one returned by the lookup is
            // used.
            var danteDeviceDriver = DeviceDriverLookup.GetDeviceDrivers( deviceName, true ).FirstOrDefault();

            if ( danteDeviceDriver == null )
            {
                Console.WriteLine( "Failed to resolve \"{0}\" to a Dante device driver.", deviceName );
                return ( null );
            }

            Console.WriteLine( "Resolved \"{0}\" to {1}...", deviceName, danteDeviceDriver );
            return ( danteDeviceDriver );
        }

        private readonly PRIRORA.TempestDante.IODevice.DeviceDriverLookup deviceDriverLookup;
    }
}
