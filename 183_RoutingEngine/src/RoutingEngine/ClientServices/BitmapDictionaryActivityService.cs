/*
 * Given a batch of addresses, this finds for each subject in the session's cache the distinct
 * addresses of the domains those addresses map to, and drops any address nested by another. It
 * then fetches fresh results for those addresses from a second session source and deploys them.
 * The cache scan and that source are linked by an inner join on subject, and the update set is
 * sent only when it is not empty. Start and Stop trace events bracket the run.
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
  internal sealed class BitmapDictionaryActivityService : ReferenceTableActivityService<BitmapDictionaryActivityService.StreamStackActivityService>
  {
    public BitmapDictionaryActivityService(TraceSource loggingSource)
      : base(loggingSource)
    {
    }

    protected override void DetachVectorAndClonePane(StreamStackActivityService[] args, QuerySession session)
    {
      // Stop is written in the finally block, so it follows Start even on an early return or an
      // exception.
      previousUserData.TraceEvent(TraceEventType.Start, 0, $"DomainRegistrationsProcessor.Process(count: {args.Length})");

      try
      {
        var routingCache = session.DisposeStreamAndClonePane;
        if (routingCache is null) return;

        var affectedSubscribersOfRegistrar = new Dictionary<Subject, Address[]>(routingCache.IncreaseAction);

        foreach (var cacheEntry in routingCache)
        {
          var affectedAddressesOfSubscriber = new StreamLoaderActivityService();
          // Sorting by QualifiedTo fixes the order of the domain addresses for this subject; null
          // lookups are dropped, and Distinct keeps the first occurrence of each address.
          var cachedResult = cacheEntry.Value;

          // Get the addresses domains.
          var domains = args.Select(registration => registration.Address).OrderBy(address => address.QualifiedTo).Select(cachedResult.DisableDiskAndClonePane).ToArray();

          // Find the subscriber addresses of any subscribers to the current routing cache.
          affectedAddressesOfSubscriber.currentQuery = domains.WhereNotNull().Select(domain => domain.Address).Distinct().ToArray();

          // Filter out any subscriber addresses nested by another one.
          var filteredSubscriberAddresses = affectedAddressesOfSubscriber.currentQuery.Where(affectedAddressesOfSubscriber.ClonePane).ToArray();

          // Subjects left with no addresses get no entry, so the join below skips them.
          if (filteredSubscriberAddresses.Length != 0)
          {
            affectedSubscribersOfRegistrar[cacheEntry.Key] = filteredSubscriberAddresses;
          }
        }

        var provider = session.ProcessBookmarkAndClonePane();
        // Returning here sends nothing, even if affected subjects were found above.
        if (provider is null) return;

        // The inner join drops any subject missing from provider; each match expands its addresses
        // into results through the provider entry and carries that entry's
        // ExitSolutionAndClonePane value.
        var updates = affectedSubscribersOfRegistrar
          .Join(provider, entry => entry.Key, entry => entry.Key, (entry, routingCacheEntry) =>
          {
            var subject = entry.Key;
            var affectedResultsOfSubject = entry.Value.SelectMany(routingCacheEntry.Value.FormatBuilderAndClonePane).ToArray();
            return new SubjectAndQueryResults(subject, affectedResultsOfSubject, routingCacheEntry.Value.ExitSolutionAndClonePane);
          })
          .ToArray();

        previousUserData.TraceEvent(TraceEventType.Information, 0, $"DomainRegistrationsProcessor.Process(count: {args.Length}) refreshed {updates.Length}");

        if (updates.Length != 0)
        {
          session.DeployStreamAndClonePane(updates);
        }

      }
      finally
      {
        previousUserData.TraceEvent(TraceEventType.Stop, 0, $"DomainRegistrationsProcessor.Process(count: {args.Length})");
      }
    }

    public struct StreamStackActivityService
    {
      public Address Address { get; set; }
    }

    private sealed class StreamLoaderActivityService
    {
      public Address[] currentQuery;

      /// <summary>
      /// Keeps an address only when no address in currentQuery reports Nests for it; for example,
      /// with [A, B] and only A.Nests(B) true, B is dropped.
      /// </summary>
      public bool ClonePane(Address current)
      {
        var targetAddress = new TreeNodeEditorActivityService();
        targetAddress.current = current;
        return !currentQuery.Any(targetAddress.ClonePane);
      }
    }

    private sealed class TreeNodeEditorActivityService
    {
      public Address current;

      public bool ClonePane(Address address)
      {
        return address.Nests(current);
      }
    }
  }
}
