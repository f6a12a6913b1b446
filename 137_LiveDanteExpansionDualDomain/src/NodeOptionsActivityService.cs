/*
 * Preserves dual-domain routes across a change of LDE configuration. When the provider raises
 * currentFilter, just before it stores a new configuration, the currently reported routes are
 * saved as source and destination addresses with a timestamp. When
 * PartitionSettingsActivityService raises AppliedConfiguration, the routing server is asked to
 * make the saved routes again and the saved copy is dropped. Routes survive only if currentFilter
 * fires before AppliedConfiguration for the same change.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.DualDomainRouting;

    using PRIRORA.SolraLor;

    using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

    using PRIRORA.RoutingEngine;

    using PRIRORA.Severity;

    using PRIRORA.LiveDanteExpansion.Driver;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class NodeOptionsActivityService : ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly SeverityTraceSource Logger =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker",
                SourceLevels.All);

        private readonly RoutingServer routingServer;

        private readonly LdeDeviceDualDomainRoutesReporter routesReporter;

        /// <summary>
        /// Local time of the last snapshot, used only in the remake log text.
        /// </summary>
        private DateTime cacheTime;

        /// <summary>
        /// Null means nothing is waiting to be remade; it is set by CacheRoutes and cleared after a
        /// remake.
        /// </summary>
        private AddressedRoutesSpecifier cachedRoutes;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeOptionsActivityService"/> class.
        /// </summary>
        [ImportingConstructor]
        private NodeOptionsActivityService(
            RoutingServer routingServer,
            LdeDeviceDualDomainRoutesReporter routesReporter,
            DriveManagerActivityService configurationProvider,
            PartitionSettingsActivityService configurationApplier)
        {
            this.routingServer = routingServer;
            this.routesReporter = routesReporter;

            // currentFilter is the provider's about-to-change event, raised while the old
            // configuration, and so the old routes, are still in place.
            configurationProvider.currentFilter += this.OnConfigurationChanging;

            configurationApplier.AppliedConfiguration += this.OnConfigurationApplied;
        }

        private void CacheRoutes()
        {
            var routes = this.routesReporter.Routes;
            // With no reported routes there is nothing to save.
            if (routes == null || routes.Count == 0)
            {
                return;
            }

            // Only addresses are kept, projected from the same route list into a source sequence
            // and a destination sequence in route order.
            this.cachedRoutes = new AddressedRoutesSpecifier(routes.Select(c => c.Source.Address), routes.Select(c => c.Destination.Address));
            this.cacheTime = DateTime.Now;
            Logger.TraceEvent(TraceEventType.Information, 0, "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", new object[] { routes.Count });
        }

        /// <summary>
        /// Reestablishes the routes across LDE after the configuration was cleared and then reapplied.
        /// </summary>
        private void RemakeRoutes()
        {
            // An applied configuration with no earlier snapshot does nothing.
            if (this.cachedRoutes == null)
            {
                return;
            }

            var description = "dual-domain routes across LDE following change of VTL/DDR configuration at " + this.cacheTime + ".";

            Logger.TraceEvent(TraceEventType.Start, 0, "Starting to remake " + description);
            this.routingServer.MakeRoutes(this.cachedRoutes);
            Logger.TraceEvent(TraceEventType.Stop, 0, "Finished remaking " + description);

            // Clearing happens only after MakeRoutes returns, so a later applied event does not
            // remake the same routes; if MakeRoutes throws, the snapshot stays.
            this.cachedRoutes = null;
        }

        private void OnConfigurationChanging(object sender, EventArgs e)
        {
            this.CacheRoutes();
        }

        private void OnConfigurationApplied(object sender, DualDomainRoutingConfigurationEventArgs e)
        {
            this.RemakeRoutes();
        }
    }
}
