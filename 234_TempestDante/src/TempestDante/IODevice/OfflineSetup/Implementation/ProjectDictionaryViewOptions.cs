#region Using Directives

using System;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion Using Directives

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// This class only exists to kludge things together until inheritance is ripped out in favor of composition.
    /// Constructing a <see cref="ProjectDictionaryViewOptions"/> that works properly is difficult, particularly
    /// because of the event registration side-effects of constructing <see cref="ISpecifiesOfflineDevice"/> instances.
    /// </summary>
    internal abstract class ProjectDictionaryViewOptions : IConfiguresOfflineDevices
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectDictionaryViewOptions"/> class.
        /// </summary>
        protected ProjectDictionaryViewOptions()
        {
        }

        /// <summary>
        /// Gets an array of all configurations; not supported by this class.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown always.</exception>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations => throw new NotSupportedException();

        /// <summary>
        /// Gets the configuration for the specified <see cref="DanteDeviceDriver"/>; not supported by this class.
        /// </summary>
        /// <param name="danteDeviceDriver">The dante device driver.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="NotSupportedException">Thrown always.</exception>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            // Lookup by driver always throws here, so callers must find configurations by UID
            // through the abstract overload instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the <see cref="OfflineDeviceConfiguration"/> with the specified <paramref name="configUid"/>,
        /// or returns <see langword="null"/> if one doesn't exist.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <returns>a configuration.</returns>
        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        /// <summary>
        /// Does not add the device; this class never assigns devices to configurations.
        /// </summary>
        /// <param name="danteDeviceDriver">The dante device driver.</param>
        /// <param name="overrideHasEverBeenBrowsed">Ignored.</param>
        /// <returns>Always null.</returns>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
        {
            // Returning null tells callers that no configuration was assigned. Nothing is
            // subscribed and no event is raised, so deriving classes never see device additions
            // through this path.
            return null;
        }

        /// <summary>
        /// Does not remove the device; this class never assigns devices to configurations.
        /// </summary>
        /// <param name="danteDeviceDriver">The dante device driver.</param>
        /// <returns>Always false.</returns>
        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
        {
            // Returning false reports that no device was detached. A derived class that does track
            // devices must not rely on this path to release them.
            return false;
        }

        /// <summary>
        /// Creates a new offline Dante device configuration; not supported by this class.
        /// </summary>
        /// <param name="classification">The classification.</param>
        /// <param name="capabilities">The capabilities.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="NotSupportedException">Thrown always.</exception>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(
            DanteDeviceClassification classification, PRIRORA.NetworkTypes.IODevice.Capabilities capabilities)
        {
            // Creation is refused outright so that no ISpecifiesOfflineDevice is constructed here,
            // because constructing one registers event handlers on the device as a side effect.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Revises a configuration to match the specified <paramref name="capabilities"/>; not supported by this class.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <param name="capabilities">The capabilities.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="NotSupportedException">Thrown always.</exception>
        bool IConfiguresOfflineDevices.Reconfigure(
            ushort configUid, PRIRORA.NetworkTypes.IODevice.Capabilities capabilities)
        {
            // Reconfiguring would replace a configuration and raise ConfigurationUpdated. This
            // view does not own configurations, so it throws rather than silently doing nothing.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reassigns the configuration referenced by the specified <paramref name="configUid"/> to
        /// <paramref name="danteDeviceDriver"/>; not supported by this class.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <param name="danteDeviceDriver">The dante device driver.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="NotSupportedException">Thrown always.</exception>
        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            // Reassignment moves a link between devices, which this view cannot do. Throwing stops
            // a caller from believing the transfer happened.
            throw new NotSupportedException();
        }

        /// <summary>
        /// De-assigns the device from its configuration by either removing its reference without
        /// deleting the configuration, or, if the configuration doesn't include any non-default
        /// settings or aspects, the configuration is removed, as well.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <returns>Returns boolean indicating if an internal configuration was deleted.</returns>
        public abstract bool DeassignConfiguration(ushort configUid);

        /// <summary>
        /// Deletes the configuration specified by its UID.  Returns boolean indicating if one was deleted.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <returns>Returns true if a configuration with the specified <paramref name="configUid"/> was deleted.</returns>
        /// <exception cref="InvalidOperationException">Thrown if a configuration with the specified <paramref name="configUid"/> is not assigned to any device.  Please call Deassign... instead.</exception>
        public abstract bool DeleteConfiguration(ushort configUid);

        /// <summary>
        /// Deletes all configurations.
        /// </summary>
        public abstract void DeleteAllConfigurations();

        /// <summary>
        /// Occurs when a configuration has been added.
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        /// <summary>
        /// Occurs when a configuration has been deleted.
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        /// <summary>
        /// Occurs when a configuration has been replaced by a newly created configuration 
        /// </summary>
        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        /// <summary>
        /// Occurs when the configuration's properties have been changed (e.g. device assignment).
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        /// <summary>
        /// Occurs whenever a configuration has been added or removed.
        /// </summary>
        public abstract event EventHandler ConfigurationCollectionChanged;
    }
}
