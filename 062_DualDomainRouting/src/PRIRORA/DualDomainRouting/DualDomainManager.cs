namespace PRIRORA.DualDomainRouting
{
    using SolraLor;
    using PRIRORA.RoutingEngine;
    using System;
    using TempestDante.IODevice;
    using UtilsLib;

    /// <summary>
    /// Interface that enables application of setting devices to the managed state.
    /// </summary>
    public interface IHandlesDualDomainConfiguation
    {
        /// <summary>
        /// Called before a configuration is applied.
        /// </summary>
        void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration);
        /// <summary>
        /// Called after a configuration is applied.
        /// </summary>
        void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration);
    }

    /// <summary>
    /// Interface for providing information about which devices are configured to
    /// run dual-domain routing on their Dante DSPs.
    /// </summary>
    public interface IProvidesDualDomainDevices
    {
        /// <summary>
        /// Looks up a configuration by TDM port number.
        /// </summary>
        ISpecifiesDualDomainDevice GetConfigurationAtTdmPortNumber(int tdmPortNumber);
        /// <summary>
        /// Looks up a configuration by device name.
        /// </summary>
        ISpecifiesDualDomainDevice GetConfigurationOfDevice(string deviceName);
        event EventHandler ConfigurationChanged;
    }

    /// <summary>
    /// Interface for accessing the count of virtual tie lines.
    /// </summary>
    public interface IProvidesVirtualTieLineCount
    {

        /// <summary>
        /// An unsigned 16-bit value, so the count ranges from 0 to 65535.
        /// </summary>
        ushort Count {
            get;
        }

        event EventHandler CountChanged;
    }

    /// <summary>
    /// Interface for accessing the host ID for a particular device.
    /// </summary>
    public interface IProvidesHostId
    {
        HostID HostId { get; }
        event EventHandler HostIdChanged;
    }

    /// <summary>
    /// Flags for controlling the formatting of status bar text.
    /// </summary>
    [Flags]
    public enum StatusBarFormatFlags
    {
        /// <summary>
        /// Values are bit flags and may be combined; None means no formatting change.
        /// </summary>
        None = 0,

        SpaceSeparated = 1,

        AbbreviateCompensated = 1 << 1,

        RemoveMonoLabel = 1 << 2,
    }
}
