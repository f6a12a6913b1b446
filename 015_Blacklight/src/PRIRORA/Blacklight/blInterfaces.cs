using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Settable port mode whose changes are announced through BlacklightPortModeChanged.
    /// </summary>
    public interface IProvidesBlacklightPortMode
    {
        BlacklightPortMode BlacklightPortMode { get; set; }

        event EventHandler BlacklightPortModeChanged;
    }

    public interface IProvidesPhysicalPortMode
    {
        /// <summary>
        /// Settable physical mode, with changes raised through PhysicalPortModeChanged.
        /// </summary>
        PhysicalPortMode PhysicalPortMode { get; set; }

        event EventHandler PhysicalPortModeChanged;
    }

    /// <summary>   Interface for provides port functions. </summary>
    public interface IProvidesBlacklightPortFunctions
    {
        /// <summary>
        /// The physical mode, the requested blacklight mode and the configured blacklight mode are
        /// exposed separately, so a request can differ from what is configured.
        /// </summary>
        IProvidesPhysicalPortMode PhysicalPortMode { get; }
        IProvidesBlacklightPortMode RequestedBlacklightPortMode { get; }
        IProvidesBlacklightPortMode ConfiguredBlacklightPortMode { get; }
    }

    /// <summary>   Interface for handles device type. </summary>
    public interface IHandlesBlacklightDeviceType
    {
        /// <summary>   Gets a type of the handled device. </summary>
        /// <value> The type of the handled device. </value>
        NetworkTypes.IODevice.BlacklightDeviceType HandledDeviceType { get; }

        /// <summary>   Gets the Madi port label. </summary>
        /// <value> The Madi port label. </value>
        String MadiPortLabel { get; }

        /// <summary>   Handles the configuration on port. </summary>
        /// <param name="blacklightPortDriver"> The blacklight port driver. </param>
        void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver);

        /// <summary>   Handles the detection on port. </summary>
        /// <param name="blacklightPortDriver"> The blacklight port driver. </param>
        void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver);
    }

    /// <summary>   Interface for the blacklight environment. </summary>
    public interface IBlacklightEnvironment
    {
        /// <summary>   Gets the sample rate status. </summary>
        /// <value> The sample rate status. </value>
        IODevice.SampleRateStatus SampleRateStatus { get; }
    }

    /// <summary>   Interface for announces blacklight hardware status changes. </summary>
    public interface IAnnouncesBlacklightHardwareStatusChanges
    {
        /// <summary>   Event queue for all listeners interested in BlacklightDeviceStatusChanged events. </summary>
        event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

    }

    public interface ISpecifiesConfiguredDeviceTypes
    {
        /// <summary>
        /// Keys are port numbers. Each port maps to at most one configured device type.
        /// </summary>
        Dictionary<UInt32, NetworkTypes.IODevice.BlacklightDeviceType> DeviceTypeByPortNumber { get; }

        /// <summary>
        /// Raised when the mapping changes, so listeners should re-read DeviceTypeByPortNumber
        /// rather than keep an earlier copy.
        /// </summary>
        event EventHandler DeviceTypesByPortNumberChanged;
    }
}
