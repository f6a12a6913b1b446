namespace PRIRORA.DualDomainRouting.Reporting
{
    using PRIRORA.RoutingEngine;
    using SolraLor;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface for monitoring the routes handled by DDR.
    /// </summary>
    public interface IReportsDualDomainRoutes
    {
        /// <summary>
        /// Occurs after the <see cref="Routes"/> property has changed.
        /// </summary>
        event EventHandler RoutesChanged;

        /// <summary>
        /// Gets the routes being handled by DDR.
        /// </summary>
        HashSet<Route> Routes { get; }
    }

    /// <summary>
    /// Route monitoring scoped to one endpoint, identified by host ID.
    /// </summary>
    public interface IReportsDualDomainRoutesAcrossDevice : IReportsDualDomainRoutes
    {
        /// <summary>
        /// Gets the identifier for the endpoint on which routes are being implemented.
        /// </summary>
        HostID DeviceHostId { get; }
    }
}
