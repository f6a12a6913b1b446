namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    ///   Provides a default implementation for some class members that are only of interest to
    ///   out-of-the-box Dante Domain Manager and are not overridable by plugins.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Maintainability", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class serves as a partial default implementation.")]
    internal abstract class OfflineDevicesConfiguratorDefaults : IConfiguresOfflineDevices
    {
        /// <summary>
        ///   Provides the offline device settings of a Dante Device specified by its identification code.
        /// </summary>
        /// <param name="configUid">Dante device specified by its identification codeto retrieve configuration settings from.</param>
        /// <returns>
        ///   The offline device settings of that device, or <c>null</c> if no offline device has the specified identification code.
        /// </returns>
        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration (ushort configUid);

        /// <summary>
        ///   Unlinks a Dante device from its offline device settings.
        /// </summary>
        /// <param name="configUid">Dante device specified by its identification code to retrieve configuration settings from.</param>
        /// <returns>
        ///   <see langword="true"/> if device unlinked from its settings, <see langword="false"/> if the <paramref name="configUid"/>
        ///   is not a valid identification code associated with any offline device configuration.
        /// </returns>
        public abstract bool DeassignConfiguration (ushort configUid);

        /// <summary>
        ///   Removes an offline device settings from the list of offline device settings. This also disassociates Dante device
        ///   associated with this settings.
        /// </summary>
        /// <param name="configUid">Identification code of the offline device settings to be deleted.</param>
        /// <returns>
        ///   <see langword="true"/> if device settings removed, <see langword="false"/> if the <paramref name="configUid"/>
        ///   is not a valid identification code associated with any offline device configuration.
        /// </returns>
        public abstract bool DeleteConfiguration (ushort configUid);

        /// <summary>
        ///   Removes all offline device settings. This also disassociates all netorked Dante Devices.
        /// </summary>
        public abstract void DeleteAllConfigurations ();

        /// <summary>
        ///   Occurs after an offline device settings object is added, so that we can hook into device discovery notifications.
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        /// <summary>
        ///   Occurs after an offline device settings object is removed, so that we can unhook from device discovery notifications.
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        /// <summary>
        ///   Occurs after an offline device settings object is replaced by another.
        /// </summary>
        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        /// <summary>
        ///   Occurs after the device settings of an existing offline device are modified.
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        /// <summary>
        ///   Occurs upon any modification of the device configuration.
        /// </summary>
        public abstract event EventHandler ConfigurationCollectionChanged;

        protected OfflineDevicesConfiguratorDefaults ()
        {
        }

        #region IConfiguresOfflineDevices interface implementation

        /// <summary>
        /// The registry is expected to supply the full list itself. This default throws.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                throw new NotSupportedException ();
            }
        }

        /// <summary>
        /// A lookup by driver is not supported here. Only the abstract lookup by uid is available.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration (DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException ();
        }

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice (DanteDeviceDriver addCandidate, bool? everNetworked)
        {
            // Adding a device by default returns null, meaning no configuration was created.
            return null;
        }

        bool IConfiguresOfflineDevices.RemoveDanteDevice (DanteDeviceDriver d)
        {
            // By default a removal reports that nothing was removed.
            return false;
        }

        /// <summary>
        /// Creating, reassigning and reconfiguring all throw NotSupportedException unless they are
        /// overridden.
        /// </summary>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration (DanteDeviceClassification deviceClassification)
        {
            throw new NotSupportedException ();
        }

        bool IConfiguresOfflineDevices.ReassignConfiguration (ushort uid, DanteDeviceDriver deviceToAssign)
        {
            throw new NotSupportedException ();
        }

        bool IConfiguresOfflineDevices.Reconfigure (ushort configId, PRIRORA.NetworkTypes.IODevice.Capabilities newSettings)
        {
            throw new NotSupportedException ();
        }

        #endregion
    }
}
