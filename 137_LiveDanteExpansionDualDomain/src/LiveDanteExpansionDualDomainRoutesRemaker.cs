/*
 * Keeps dual-domain routes across a configuration change. When the provider raises
 * ConfigurationChanging, the current routes are copied into a cache, and when the reapplier raises
 * AppliedConfiguration, the cache is passed to the routes maker's SplitStore and then cleared. The
 * order matters: the cache is taken while the old configuration is still in place and replayed
 * only after the new one has been applied.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.RoutingEngine;

namespace LiveDanteExpansion.DualDomain;

[Export(typeof(ILiveDanteExpansionInitComponent))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class LiveDanteExpansionDualDomainRoutesRemaker : ILiveDanteExpansionInitComponent
{
    private readonly MethodSiteRegistryTree routesMaker;
    private readonly LiveDanteExpansionDualDomainRoutesReporter routesReporter;
    /// <summary>
    /// Time of the last cache; used only in the remake log line.
    /// </summary>
    private DateTime cachedAt;
    /// <summary>
    /// Null when nothing is pending; CacheRoutes sets it and RemakeCachedRoutes clears it.
    /// </summary>
    private PathEditorRegistryTree cachedRoutes;

    [ImportingConstructor]
    private LiveDanteExpansionDualDomainRoutesRemaker(MethodSiteRegistryTree routesMaker, LiveDanteExpansionDualDomainRoutesReporter routesReporter,
        LiveDanteExpansionDualDomainConfigurationProvider configurationProvider, LiveDanteExpansionDualDomainConfigReapplier configReapplier)
    {
        this.routesMaker = routesMaker;
        this.routesReporter = routesReporter;

        configurationProvider.ConfigurationChanging += OnConfigurationChanging;
        configReapplier.AppliedConfiguration += OnAppliedConfiguration;
    }

    private void CacheRoutes()
    {
        var routes = routesReporter.Routes;

        // A null or empty route list leaves any earlier cache untouched rather than clearing it,
        // so a pending cache survives a second change that finds no routes.
        if (routes == null || routes.Count == 0)
            return;

        // Only source and destination addresses are kept, as two parallel lazy Select projections
        // over the reported routes.
        cachedRoutes = new PathEditorRegistryTree(routes.Select(static route => route.Source.Address),
            routes.Select(static route => route.Destination.Address));
        cachedAt = DateTime.Now;

        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
            "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.",
            routes.Count);
    }

    private void RemakeCachedRoutes()
    {
        // With no pending cache, there is nothing to restore after this applied configuration.
        if (cachedRoutes == null) return;

        var logEntry = $"dual-domain routes across LDE following change of VTL/DDR configuration at {cachedAt}.";

        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Start, 0,
            "Starting to remake " + logEntry);

        routesMaker.SplitStore(cachedRoutes);

        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Stop, 0,
            "Finished remaking " + logEntry);

        // Cleared only after SplitStore returns; if it throws, the cache stays and the next
        // applied configuration tries again.
        cachedRoutes = null;
    }

    private void OnConfigurationChanging(object sender, EventArgs e)
    {
        CacheRoutes();
    }

    private void OnAppliedConfiguration(object sender, PRIRORA.DualDomainRouting.DualDomainRoutingConfigurationEventArgs e)
    {
        RemakeCachedRoutes();
    }
}
