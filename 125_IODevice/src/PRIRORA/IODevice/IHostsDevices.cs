using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface for a device host that hosts multiple <see cref="IODevice.DeviceDriverBase"/> elements.  This interface compartmentalizes the
    /// concept of a device host for the environment.
    /// </summary>
    public interface IHostsDevices
    {
        /// <summary>
        /// Container surrounding common resources.  Implementations of this interface can create this during start-up.
        /// </summary>
        Container Services { get; }

        /// <summary>
        /// Get ID of this host.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// This iDevice's regularity
        /// </summary>
        AssignerRegularity Regularity { get; }

        /// <summary>
        /// The asssigned regular value
        /// </summary>
        int Regular { get; }

        /// <summary>
        /// Index this device will present itself to the environment.  This
        /// coule be be used as a unique identifier.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Get a unique name for the given device driver
        /// </summary>
        /// <param name="deviceDriver">Device driver</param>
        /// <returns>Unique name</returns>
        string BuildDeviceName( DeviceDriverBase deviceDriver );

        /// <summary>
        /// Status of the network we are attached to
        /// </summary>
        NetworkStatus NetworkStatus { get; }

        /// <summary>
        /// Indicates that the network's status has changed.
        /// </summary>
        event EventHandler NetworkStatusChanged;
        
        #region Device Set

        /// <summary>
        /// Get all the device classifications this host supports.
        /// </summary>
        IEnumerable<Classification> SupportedClassifications { get; }

        /// <summary>
        /// Indicate that the collection of supported devices has changed.
        /// </summary>
        event EventHandler<DeviceClassificationsEventArgs> SupportedClassificationsChanged;

        /// <summary>
        /// Devices this host is managing.
        /// </summary>
        DeviceCollection HostedDevices { get; }

        /// <summary>
        /// Devices that have been detected that this host does not adopt.
        /// </summary>
        DeviceCollection ConflictingDevices { get; }

        /// <summary>
        /// Attempt to attach a new device to this device host. The host becomes responsible
        /// for cleanup.
        /// </summary>
        /// <param name="newDevice">New device to host</param>
        /// <returns>True if successfully attached, false otherwise.</returns>
        bool AttachDevice( DeviceDriverBase newDevice );

        /// <summary>
        /// Get the device at the given index, or null if that index doesn't exist.
        /// </summary>
        /// <param name="index">Index to retrieve a device for.</param>
        /// <returns>Device driver or null if index is out of range.</returns>
        DeviceDriverBase GetDeviceAtIndex( int index );

        #endregion
    }
}
