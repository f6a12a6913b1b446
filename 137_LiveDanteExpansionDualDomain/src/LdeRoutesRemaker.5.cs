/*
 * Keeps dual-domain routes across LDE configuration changes. When the configuration provider
 * raises ConfigurationChanging, it snapshots the addresses of the routes currently reported. When
 * the reapplier raises AppliedConfiguration, it asks the routing server to make those routes again
 * and then discards the snapshot. The cached specifier and timestamp are the only state shared
 * between the two handlers.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    /// <summary>
    /// Caches the dual-domain routes across the LDE before a configuration change and remakes them once the new configuration is applied.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeRoutesRemaker : ILiveDanteExpansionInitComponent
    {
        #region Static Fields

        /// <summary>
        /// Logs every level, including the Start and Stop events that bracket a remake.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);

        #endregion

        #region Fields

        private readonly RoutingServer routingServer;

        private readonly LdeDeviceDualDomainRoutesReporter ledDualDomainRouteReporter;

        /// <summary>
        /// Local time of the last caching, used only in the remake log text.
        /// </summary>
        private DateTime configurationChangeDt;

        /// <summary>
        /// Null means there is nothing to remake. It is set by CacheRoutes and cleared after a
        /// completed remake.
        /// </summary>
        private AddressedRoutesSpecifier aRoutesSpecifier;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The configuration provider and the reapplier are used only for subscribing, so they are
        /// not stored.
        /// </summary>
        [ImportingConstructor]
        private LdeRoutesRemaker(
            RoutingServer routingServer, 
            LdeDeviceDualDomainRoutesReporter ledDualDomainRouteReporter, 
            LdeCurrentConfigurationProvider ledDualDomainDeviceConfig, 
            LdeDeviceConfigReapplier ledDualDomainDeviceConfigApplier)
        {
            this.routingServer = routingServer;
            this.ledDualDomainRouteReporter = ledDualDomainRouteReporter;

            ledDualDomainDeviceConfig.ConfigurationChanging += this.HandleConfigurationChanging;
            ledDualDomainDeviceConfigApplier.AppliedConfiguration += this.HandleConfigurationApplied;
        }

        #endregion

        #region Methods

        /// <summary>
        /// With no routes, or a null list, it returns without touching the specifier, so a snapshot
        /// not yet remade survives.
        /// </summary>
        private void CacheRoutes()
        {
            var dualDomainRoutes = this.ledDualDomainRouteReporter.Routes;
            if (dualDomainRoutes == null || dualDomainRoutes.Count == 0)
            {
                return;
            }

            // Source and destination addresses are taken in the same route order, so the two
            // sequences pair up by position.
            this.aRoutesSpecifier =
                new AddressedRoutesSpecifier(
                    dualDomainRoutes.Select(x => x.Source.Address), 
                    dualDomainRoutes.Select(x => x.Destination.Address));

            this.configurationChangeDt = DateTime.Now;

            Log.TraceEvent(
                TraceEventType.Information, 
                0, 
                "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", 
                dualDomainRoutes.Count);
        }

        /// <summary>
        /// Clearing the snapshot after MakeRoutes prevents a later apply with no new change from
        /// remaking the same routes. If MakeRoutes throws, the clearing line is skipped and the
        /// next apply retries.
        /// </summary>
        private void RemakeRoutes()
        {
            if (this.aRoutesSpecifier == null)
            {
                return;
            }

            string message = "dual-domain routes across LDE following change of VTL/DDR configuration at " +
                             this.configurationChangeDt + ".";

            Log.TraceEvent(TraceEventType.Start, 0, "Starting to remake " + message);
            this.routingServer.MakeRoutes(this.aRoutesSpecifier);
            Log.TraceEvent(TraceEventType.Stop, 0, "Finished remaking " + message);

            this.aRoutesSpecifier = null;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Must run while the old configuration is still stored, which StoreConfiguration
        /// guarantees by raising Changing first.
        /// </summary>
        private void HandleConfigurationChanging(object sender, EventArgs e)
        {
            this.CacheRoutes();
        }

        private void HandleConfigurationApplied(object sender, DualDomainRoutingConfigurationEventArgs e)
        {
            this.RemakeRoutes();
        }

        #endregion
    }
}
