namespace LiveDanteExpansion.DualDomain
{
  using System;
  using System.ComponentModel.Composition;
  using System.Diagnostics;
  using System.Linq;
  using DualDomainRouting;
  using Driver;
  using Reporting;
  using PRIRORA.RoutingEngine;
  using PRIRORA.Severity;

  /// <summary>
  /// Caches the routes across the expansion unit before a configuration change and remakes them
  /// once the new configuration has been applied.
  /// </summary>
  [Export(typeof (ILiveDanteExpansionInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class LdeRoutesRemaker : ILiveDanteExpansionInitComponent
  {
    private readonly RoutingServer routingServer;
    private readonly LdeDeviceDualDomainRoutesReporter routesReporter;

    /// <summary> When the dual-domain routes were cached. </summary>
    private DateTime cachedAt;

    /// <summary> The dual-domain routes that were previously established. </summary>
    private AddressedRoutesSpecifier cachedRoutes;

    [ImportingConstructor]
    private LdeRoutesRemaker(RoutingServer routingServer, LdeDeviceDualDomainRoutesReporter routesReporter, LdeCurrentConfigurationProvider configurationProvider,
      PageDictionaryConditionInfo configurationApplier)
    {
      this.routingServer = routingServer;
      this.routesReporter = routesReporter;
      // The caching and the remaking are driven by two different sources: the provider's Changing
      // event and the applier's AppliedConfiguration event.
      configurationProvider.ConfigurationChanging += OnConfigurationChanging;
      configurationApplier.AppliedConfiguration += OnAppliedConfiguration;
    }

    /// <summary>
    /// The <see cref="System.Diagnostics.TraceSource"/> to use for this type.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);

    /// <summary>
    /// Prepares the <see cref="cachedRoutes"/> and <see cref="cachedAt"/>.
    /// </summary>
    private void CacheRoutes()
    {
      var routes = routesReporter.Routes;

      // An empty or null route list leaves any earlier cache in place.
      if (routes == null || routes.Count == 0) return;

      // Only the source and destination addresses are kept, because the route objects may not
      // survive the reconfiguration.
      cachedRoutes = new AddressedRoutesSpecifier(routes.Select(route => route.Source.Address), routes.Select(route => route.Destination.Address));
      cachedAt = DateTime.Now;

      traceSource.TraceEvent(TraceEventType.Information, 0, "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", routes.Count);
    }

    /// <summary>
    /// Creates dual-domain routes across the LDE using the <see cref="routesReporter">LDE dual-domain routes</see> <see cref="cachedRoutes">saved before</see> remaking the 
    /// dual-domain channels configuration.
    /// </summary>
    private void RemakeRoutes()
    {
      // Nothing is remade unless a cache was taken since the last remake.
      if (cachedRoutes == null) return;

      string description = @"dual-domain routes across LDE following change of VTL/DDR configuration at " + cachedAt + @".";
      traceSource.TraceEvent(TraceEventType.Start, 0, @"Starting to remake " + description);

      routingServer.MakeRoutes(cachedRoutes);

      traceSource.TraceEvent(TraceEventType.Stop, 0, @"Finished remaking " + description);

      // Clearing the cache makes each cached set be remade at most once.
      cachedRoutes = null;
    }

    /// <summary>
    /// Event handler for <see cref="LdeCurrentConfigurationProvider.ConfigurationChanging"/>.
    /// </summary>
    /// <param name="sender"> Event sender, unused. </param>
    /// <param name="e"> Event args, unused. </param>
    private void OnConfigurationChanging(object sender, EventArgs e)
    {
      CacheRoutes();
    }

    /// <summary>
    /// Event handler for <see cref="PageDictionaryConditionInfo.AppliedConfiguration"/>.
    /// </summary>
    /// <param name="sender"> Event sender, unused. </param>
    /// <param name="e"> Event args, unused. </param>
    private void OnAppliedConfiguration(object sender, DualDomainRoutingConfigurationEventArgs e)
    {
      RemakeRoutes();
    }
  }
}
