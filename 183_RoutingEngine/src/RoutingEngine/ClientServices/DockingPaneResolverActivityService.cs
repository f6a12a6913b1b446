/*
 * Given a batch of addresses, this refreshes the session in two passes over two session sources.
 * From the cache it collects, per subject, the distinct non-null results for those addresses and
 * rebuilds only the subjects that have any. From the provider it maps each address to a domain,
 * expands the domain addresses into results and deploys one entry for each provider subject.
 * ResourceActivityService carries the batch into both per-entry selectors, and Start and Stop
 * trace events bracket the run.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
  internal sealed class DockingPaneResolverActivityService : ReferenceTableActivityService<DockingPaneResolverActivityService.PageSetActivityService>
  {
    public DockingPaneResolverActivityService(TraceSource loggingSource)
      : base(loggingSource)
    {
    }

    protected override void DetachVectorAndClonePane(PageSetActivityService[] args, QuerySession session)
    {
      // The activity is created before the try block so that the finally block can read the batch
      // length on every exit path.
      var activity = new ResourceActivityService();
      activity.currentQuery = args;
      previousUserData.TraceEvent(TraceEventType.Start, 0, $"DomainUnregistrationBatchProcessor.Process(count: {activity.currentQuery.Length})");
      try
      {
        var routingCache = session.DisposeStreamAndClonePane;
        if (routingCache is null) return;

        // Subjects whose result array is empty after Distinct are dropped here, so only subjects
        // that have results are rebuilt.
        var affectedRegistrationOfSubject = routingCache.Select(activity.ClonePane).Where(update => update.affectedResultsOfSubject.Length != 0).ToArray();

        var provider = session.ProcessBookmarkAndClonePane();
        // A null provider returns before either update is sent, so the cache scan above then has
        // no effect on the session.
        if (provider is null) return;

        // No filter is applied here: the array holds one entry per provider subject, including
        // entries with empty result arrays, so the deploy below runs whenever provider has any
        // entry.
        var resultsRemovalsOfSubject = provider.Select(activity.LoadActivity).ToArray();

        previousUserData.TraceEvent(TraceEventType.Information, 0,
          $"DomainRegistrationBatchProcessor.Process(count: {activity.currentQuery.Length}) refreshed {affectedRegistrationOfSubject.Length}");

        if (affectedRegistrationOfSubject.Length > 0)
        {
          // Select is deferred, so the session receives a lazy sequence; the rebuild call is made
          // before the deploy call.
          var updates = affectedRegistrationOfSubject.Select(affectedRegistration => new SubjectAndQueryResults(affectedRegistration.subject, affectedRegistration.affectedResultsOfSubject, affectedRegistration.cacheId));
          session.RebuildDockingPaneAndClonePane(updates);
        }

        previousUserData.TraceEvent(TraceEventType.Information, 0,
          $"DomainRegistrationBatchProcessor.Process(count: {activity.currentQuery.Length}) refreshed {resultsRemovalsOfSubject.Length}");

        if (resultsRemovalsOfSubject.Length > 0)
        {
          var removals = resultsRemovalsOfSubject.Select(routingCacheEntry => new SubjectAndQueryResults(routingCacheEntry.subject, routingCacheEntry.refreshedResultsOfSubject, routingCacheEntry.cacheId));

          session.DeployStreamAndClonePane(removals);
        }

      }
      finally
      {
        previousUserData.TraceEvent(TraceEventType.Stop, 0, $"DomainUnregistrationBatchProcessor.Process(count: {activity.currentQuery.Length})");
      }
    }

    public struct PageSetActivityService
    {
      public Address Address { get; set; }
    }

    private sealed class ResourceActivityService
    {
      public PageSetActivityService[] currentQuery;

      public TemplateScopeActivityService<Subject, RoutingQueryResult[], ulong> ClonePane(KeyValuePair<Subject, FileSettingsActivityService> routingCacheEntry)
      {
        var affectedResultsOfSubject = currentQuery.Select(update => update.Address).SelectMany(routingCacheEntry.Value.FormatBuilderAndClonePane).WhereNotNull().Distinct().ToArray();
        return new TemplateScopeActivityService<Subject, RoutingQueryResult[], ulong>(routingCacheEntry.Key, affectedResultsOfSubject, routingCacheEntry.Value.ExitSolutionAndClonePane);
      }

      public PaneConverterActivityService<Subject, RoutingQueryResult[], ulong> LoadActivity(KeyValuePair<Subject, FileSettingsActivityService> routingCacheEntry)
      {
        var activity = new MenuItemContextActivityService();
        activity.routingCacheEntry = routingCacheEntry;
        // Each address maps to its domain, nulls are removed, duplicate domains collapse, and the
        // domain addresses are expanded into results; unlike ClonePane, these results are neither
        // null-filtered nor de-duplicated.
        var refreshedResultsOfSubject = currentQuery.Select(activity.ClonePane).WhereNotNull().Distinct().Select(domain => domain.Address).SelectMany(activity.routingCacheEntry.Value.FormatBuilderAndClonePane).ToArray();
        return new PaneConverterActivityService<Subject, RoutingQueryResult[], ulong>(activity.routingCacheEntry.Key, refreshedResultsOfSubject, activity.routingCacheEntry.Value.ExitSolutionAndClonePane);
      }
    }

    private sealed class MenuItemContextActivityService
    {
      public KeyValuePair<Subject, FileSettingsActivityService> routingCacheEntry;

      public Domain ClonePane(DockingPaneResolverActivityService.PageSetActivityService current)
      {
        return routingCacheEntry.Value.DisableDiskAndClonePane(current.Address);
      }
    }
  }
}
