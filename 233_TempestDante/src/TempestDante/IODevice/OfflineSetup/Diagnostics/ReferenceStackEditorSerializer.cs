#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

using SLG = System.Linq.Enumerable;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Serves as a base class for editor commands relating to diagnostics for offline device
    /// configuration.
    /// </summary>
    internal abstract class ReferenceStackEditorSerializer
    {
        #region Public Static Data Members

        /// <summary>
        /// The name of the argument by which a UID is passed.
        /// </summary>
        public const string cancelAvailable = "uid";

        /// <summary>
        /// The name of the argument by which a device is passed.
        /// </summary>
        public const string containerDisposed = "device";

        #endregion // Public Static Data Members

        #region Construction

        /// <summary>
        /// The driver lookup is captured once from its singleton when the command is built. The
        /// configuration provider is set later by MEF property import, so it is not available
        /// inside constructors.
        /// </summary>
        protected ReferenceStackEditorSerializer()
        {
            deviceDriverLookup = DeviceDriverLookup.Instance;
            
        } // End Construction

        #endregion // Construction
        #region Public Properties

        public DeviceDriverLookup DeviceDriverLookup
        {
            get { return deviceDriverLookup; }
        }

        /// <summary>
        /// An instance of <see cref="IConfiguresOfflineDevices"/>, to be provided by MEF.
        /// </summary>
        [Import]
        public IConfiguresOfflineDevices OfflineDevicesConfig
        {
            // This stays null until MEF satisfies the import. Handlers rely on composition having
            // finished before any command runs.
            get { return offlineDevicesConfig; }
            private set { offlineDevicesConfig = value; }
        }

        #endregion // Public Properties
        #region Protected Methods

        /// <summary>
        /// Allocates an offline device configuration from an input containing an offline device
        /// configuration id.
        /// </summary>
        /// <param name="args">
        /// Argument values provided to a constructor to act as input.
        /// </param>
        /// <returns>
        /// An offline device configuration, or <see langword="null"/> if no offline device
        /// configuration could be resolved from the input.
        /// </returns>
        protected ISpecifiesOfflineDevice ResolveOfflineDeviceConfiguration(UserArgumentValues args)
        {
            int uid;
            // The argument name is shared with the derived commands, so every command reads its
            // UID under the same "uid" name.
            if (!args.GetInt32ValueForArgument(cancelAvailable, out uid))
            {
                return null;
            }

            // The same 16-bit narrowing applies here, so values outside 0 to 65535 are rejected
            // rather than wrapped to an unrelated configuration.
            if (uid < ushort.MinValue || uid > ushort.MaxValue)
            {
                Console.WriteLine
                (
                    "Failed to obtain an offline device configuration for {0}.",
                    uid
                );
                return null;
            }
            ISpecifiesOfflineDevice odc =
                OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)uid);
            if (odc == null)
            {
                Console.WriteLine
                (
                    "Failed to obtain an offline device configuration for {0}.",
                    uid
                );
                return null;
            }

            return odc;
        } // End ISpecifiesOfflineDevice ResolveOfflineDeviceConfiguration( UserArgumentValues args )
        /// <summary>
        /// Allocates a Dante device driver from an input containing the name of a Dante device.
        /// </summary>
        /// <param name="args">
        /// Argument values provided to a constructor to act as input.
        /// </param>
        /// <returns>
        /// The first Dante device driver resolved from the provided input, or
        /// <see langword="null"/> if no Dante device could be resolved from it.
        /// </returns>
        protected DanteDeviceDriver ResolveDeviceDriver
        (
            UserArgumentValues args
        )
        {
            string name;
            // If the device argument is missing, null is returned and nothing is printed here.
            if (!args.GetValueForArgument(containerDisposed, out name))
            {
                return null;
            }

            // The true flag is passed straight to the lookup. When the name matches several
            // drivers, only the first one is used and the rest are ignored.
            DanteDeviceDriver driver =
                DeviceDriverLookup.GetDeviceDrivers(name, true).FirstOrDefault();
            if (driver == null)
            {
                Console.WriteLine
                (
                    "Failed to resolve \"{0}\" to a Dante device driver.",
                    name
                );
                return null;
            }

            // The resolved driver is echoed so that the user can see which device a partial name
            // picked.
            Console.WriteLine("Resolved \"{0}\" to {1}...", name, driver);
            return driver;
        } // End DanteDeviceDriver ResolveDeviceDriver( UserArgumentValues args )

        #endregion // Protected Methods
        #region Private Data Members

        /// <summary>
        /// A Dante device driver lookup.
        /// </summary>
        readonly DeviceDriverLookup deviceDriverLookup;
        /// <summary>
        /// An instance of <see cref="IConfiguresOfflineDevices"/>, to be provided by MEF.
        /// </summary>
        private IConfiguresOfflineDevices offlineDevicesConfig;

        #endregion // Private Data Members
    } // End abstract class ReferenceStackEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics
