#region Using Directives

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;
using System.Linq;

#endregion // Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Abstract base class for offline setup CLI diagnostics commands.
    /// </summary>
    internal abstract class OfflineSetupCommandBase
    {
        //  Constant(s)

        #region Constants

        /// <summary>
        /// Argument name for device UID.
        /// </summary>
        public const string UID_ARG = "uid";

        /// <summary>
        /// Argument name for device.
        /// </summary>
        public const string DEVICE_ARG = "device";

        #endregion // Constants

        //  Member variable(s)

        #region Member Variables

        /// <summary>
        /// Dante Device Driver lookup/resolution.
        /// </summary>
        private DeviceDriverLookup deviceDriverLookup;

        /// <summary>
        /// Core offline device configuration and management.
        /// </summary>
        private IConfiguresOfflineDevices offlineDevicesConfig;

        #endregion // Member Variable(s)

        //  Construction/Destruction

        #region Construction/Destruction

        /// <summary>
        /// Standard constructor.
        /// </summary>
        protected OfflineSetupCommandBase ()
        {
        }

        #endregion // Construction/Destruction

        //  Component import

        #region Component Import

        /// <summary>
        /// Dante device driver lookup.
        /// </summary>
        [ Import ]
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

        /// <summary>
        /// Offline device configuration object.
        /// </summary>
        [ Import ]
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

        #endregion // Component Import

        //  Component resolution

        #region Component Resolution

        /// <summary>
        /// Resolves an offline device configuration object from the system argument.
        /// </summary>
        /// <param name="args">Values easily retrieved for specified arguments.</param>
        /// <returns>
        /// The newly resolved offline device configuration object, else null if
        /// no offline device configuration object could be resolved.
        /// </returns>
        protected ISpecifiesOfflineDevice ResolveConfiguration (UserArgumentValues args)
        {
            // Resolve the offline device configuration object...
            int uid;
            // When the argument is missing or not an integer, this returns null without printing,
            // so callers cannot tell that case from a lookup failure and just stop.
            if (
                    !args.GetInt32ValueForArgument(
                            UID_ARG,
                            out uid
                        )
                )
            {
                return null;
            }

            // The int is cast to ushort here as well, so out-of-range values find no configuration
            // rather than wrapping onto an unrelated one.
            var config = uid < ushort.MinValue || uid > ushort.MaxValue ? null : OfflineDevicesConfig.GetOfflineDeviceConfiguration( ( ushort ) uid );
            if ( config == null )
            {
                // Unlike the parse failure above, a UID that parses but matches nothing is
                // reported here before null is returned.
                Console.WriteLine(
                        "Failed to obtain an offline device configuration for {0}.",
                        uid
                    );
                return null;
            }

            return config;
        }

        /// <summary>
        /// Resolves a Dante device driver object from the system argument.
        /// </summary>
        /// <param name="args">Values easily retrieved for specified arguments.</param>
        /// <returns>
        /// The newly resolved Dante device driver object, else null if no such
        /// device driver object could be resolved.
        /// </returns>
        protected DanteDeviceDriver ResolveDeviceDriver (UserArgumentValues args)
        {
            // Resolve the Dante device name...
            string danteName;
            // A missing device name returns null silently, leaving any message about it to the
            // argument layer.
            if ( !args.GetValueForArgument( DEVICE_ARG, out danteName ) )
                return null;

            // Perform a device driver lookup from the Dante device name...
            var driver = DeviceDriverLookup.GetDeviceDrivers( danteName, true ).FirstOrDefault();
            // The second argument of GetDeviceDrivers is passed as true, and when several drivers
            // match, only the first is used.
            if ( driver == null )
            {
                Console.WriteLine(
                        "Failed to resolve \"{0}\" to a Dante device driver.",
                        danteName
                    );
                return null;
            }

            // The resolved driver is echoed so the user can see which device a partial name
            // matched before anything changes.
            Console.WriteLine(
                        "Resolved \"{0}\" to {1}...",
                        danteName,
                        driver
                    );

            return driver;
        }

        #endregion // Component Resolution
    }
}
