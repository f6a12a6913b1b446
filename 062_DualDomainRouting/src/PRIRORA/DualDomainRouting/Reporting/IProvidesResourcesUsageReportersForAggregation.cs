namespace PRIRORA.DualDomainRouting.Reporting
{
    using System;
    using System.Collections.Generic;
    using SolraLor;

    /// <summary>
    /// Interface for providing reporters of <see cref="ResourcesUsage"/> instances.
    /// </summary>
    public interface IProvidesResourcesUsageReportersForAggregation
    {
        /// <summary>
        /// Gets an enumeration over reporters of the bandwidth usage in ddr-equipped
        /// devices for aggregation with each other.
        /// </summary>
        IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters { get; }
    }

    /// <summary>
    /// Interface for reporting on bandwidth usage in DDR-equipped devices.
    /// </summary>
    public interface IReportsDualDomainResourcesUsage
    {
        /// <summary>
        /// Gets the instance of <see cref="ResourcesUsage"/> that models the resources
        /// usage of the DDR engine.
        /// </summary>
        ResourcesUsage Usage { get; }

        /// <summary>
        /// Occurs when the value of the <see cref="Usage"/> property changes.
        /// </summary>
        event EventHandler UsageChanged;
    }

    /// <summary>
    /// Interface for reporting on bandwidth usage in DDR-equipped devices.
    /// </summary>
    public interface IReportsDualDomainDeviceResourcesUsage : IReportsDualDomainResourcesUsage
    {
        /// <summary>
        /// Gets the host ID associated with the device.
        /// </summary>
        HostID DeviceHostId { get; }

        /// <summary>
        /// Gets the maximum bandwidth usage on a single network interface in bits per
        /// second.
        /// </summary>
        uint MaximumBandwidth { get; }
    }
}
