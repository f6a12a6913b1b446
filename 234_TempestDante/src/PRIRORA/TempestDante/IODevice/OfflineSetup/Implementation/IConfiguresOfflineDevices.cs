#region Using Directives

using System;

using PRIRORA.NetworkTypes.IODevice;

#endregion Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary> An interface for configuring offline devices. </summary>
    public interface IConfiguresOfflineDevices
    {
        /// <summary>
        /// Gets an array of all configurations.
        /// Each item in the array represents a Dante device configuration in an offline network setup, which may or
        /// may not be assigned to a <see cref="DanteDeviceDriver"/>.
        /// </summary>
        /// <value>an array of configurations.</value>
        ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations { get; }

        /// <summary>
        /// Gets the <see cref="OfflineDeviceConfiguration"/> for the specified <see cref="DanteDeviceDriver"/>,
        /// or returns null if one does not exist.
        /// </summary>
        /// <param name="danteDeviceDriver">The dante device driver.</param>
        /// <returns>a configuration.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="danteDeviceDriver"/> is null.</exception>
        ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver);

        /// <summary>
        /// Gets the <see cref="OfflineDeviceConfiguration"/> with the specified <paramref name="configUid"/>,
        /// or returns <see langword="null"/> if one doesn't exist.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <returns>a configuration.</returns>
        ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        /// <summary>
        /// Assigns the specified <see cref="DanteDeviceDriver"/> to any <see cref="OfflineDeviceConfiguration"/>
        /// with matching device and network identifiers.  If a configuration is not found, a new one is created.
        /// Returns the assigned configuration.
        /// </summary>
        /// <param name="danteDeviceDriver">The dante device driver.</param>
        /// <param name="overrideHasEverBeenBrowsed">If set, the HasEverBeenNetworked status will be set to this boolean value if the device is assigned to a new configuration.</param>
        /// <returns>Returns the assigned configuration or null if <paramref name="danteDeviceDriver"/> is null.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="danteDeviceDriver"/> is null or no match is found in the offline project configurations.</exception>
        ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed = null);

        /// <summary>
        /// Assigns the specified <see cref="DanteDeviceDriver"/> from any <see cref="OfflineDeviceConfiguration"/> it may be assigned to.
        /// Returns boolean indicating success.
        /// </summary>
        /// <param name="danteDeviceDriver">The dante device driver.</param>
        /// <returns>Returns true if <paramref name="danteDeviceDriver"/> was removed, otherwise false.</returns>
        bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver);

        /// <summary>
        /// Creates a new offline Dante device configuration with the specified <paramref name="danteDeviceClassification"/>.
        /// </summary>
        /// <param name="danteDeviceClassification">The dante device classification.</param>
        /// <param name="danteDeviceCapabilities">The dante device capabilities.</param>
        /// <returns>The newly created offline device.</returns>
        /// <exception cref="NotSupportedException">Thrown for unrecognized classification types.</exception>
        ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification, Capabilities danteDeviceCapabilities = null);

        /// <summary>
        /// Revises the configuration of <paramref name="danteDeviceDriver"/> to match the specified
        /// <paramref name="capabilities"/> of the device.  Returns boolean indicating success.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <param name="capabilities">The capabilities.</param>
        /// <returns>Returns true if <paramref name="capabilities"/> represented the change in capabilities for the specified device.</returns>
        bool Reconfigure(ushort configUid, Capabilities capabilities);

        /// <summary>
        /// Reassigns the device referenced by the specified <paramref name="configUid"/>, updating
        /// its configuration mapping so that it is assigned to <paramref name="danteDeviceDriver"/>.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <param name="danteDeviceDriver">The dante device driver.</param>
        /// <returns>boolean indicating success.</returns>
        /// <exception cref="ArgumentException">Thrown if the source configuration cannot be found.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="danteDeviceDriver"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if <paramref name="danteDeviceDriver"/> is already assigned to a configuration.</exception>
        bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver);

        /// <summary>
        /// De-assigns the device from its configuration by either removing its reference without
        /// deleting the configuration, or, if the configuration doesn't include any non-default
        /// settings or aspects, the configuration is removed, as well.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <returns>Returns boolean indicating if an internal configuration was deleted.</returns>
        bool DeassignConfiguration(ushort configUid);

        /// <summary>
        /// Deletes the configuration specified by its UID.  Returns boolean indicating if one was deleted.
        /// </summary>
        /// <param name="configUid">The configuration unique identifier.</param>
        /// <returns>Returns true if a configuration with the specified <paramref name="configUid"/> was deleted.</returns>
        /// <exception cref="InvalidOperationException">Thrown if a configuration with the specified <paramref name="configUid"/> is not assigned to any device.  Please call Deassign... instead.</exception>
        bool DeleteConfiguration(ushort configUid);

        /// <summary>
        /// Deletes all configurations.
        /// </summary>
        void DeleteAllConfigurations();

        /// <summary>
        /// Occurs when a configuration has been added.
        /// </summary>
        event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        /// <summary>
        /// Occurs when a configuration has been deleted.
        /// </summary>
        event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        /// <summary>
        /// Occurs when a configuration has been replaced by a newly created configuration 
        /// </summary>
        event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        /// <summary>
        /// Occurs when the configuration's properties have been changed (e.g. device assignment).
        /// </summary>
        event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        /// <summary>
        /// Occurs whenever a configuration has been added or removed.
        /// </summary>
        event EventHandler ConfigurationCollectionChanged;
    }
}
