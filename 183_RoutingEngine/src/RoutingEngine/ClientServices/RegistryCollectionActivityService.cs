/*
 * Applies a batch of network status changes to every cached subject. For each change it fetches
 * that subject's results for the changed Id, sets their IsOnline flag and gathers them into one
 * update per subject. Subjects with no matching results are skipped, and the collected updates are
 * deployed in a single call, bracketed by Start and Stop trace events.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
  internal sealed class RegistryCollectionActivityService : ReferenceTableActivityService<NetworkStatusEventArgs<Address>>
  {
    public RegistryCollectionActivityService(TraceSource loggingSource)
      : base(loggingSource)
    {
    }

    protected override void DetachVectorAndClonePane(NetworkStatusEventArgs<Address>[] args, QuerySession session)
    {
      previousUserData.TraceEvent(TraceEventType.Start, 0, $"DomainNetworkStatusChangeBatchProcessor.Process(count: {args.Length})");

      try
      {
        var routingCache = session.DisposeStreamAndClonePane;
        // With no cache there is nothing to refresh, but the finally block still writes the Stop
        // event.
        if (routingCache is null) return;

        var updates = new List<SubjectAndQueryResults>();

        foreach (var cacheEntry in routingCache)
        {
          var refreshedResultsOfSubject = new List<RoutingQueryResult>();
          var cachedResult = cacheEntry.Value;

          foreach (var arg in args)
          {
            var affectedResultsOfSubject = cachedResult.FormatBuilderAndClonePane(arg.Id).ToArray();

            if (affectedResultsOfSubject.Length != 0)
            {
              // Any status other than Online sets IsOnline to false.
              var setOnline = arg.Status == NetworkStatus.Online;
              foreach (var affectedResult in affectedResultsOfSubject)
              {
                affectedResult.IsOnline = setOnline;
              }
            }

            // Results are appended per arg with no de-duplication, so an Id repeated in the batch
            // adds its results again, and the later arg's status is applied last.
            refreshedResultsOfSubject.AddRange(affectedResultsOfSubject);
          }

          if (refreshedResultsOfSubject.Count > 0)
          {
            updates.Add(new SubjectAndQueryResults(cacheEntry.Key, refreshedResultsOfSubject.ToArray(), cachedResult.ExitSolutionAndClonePane));
          }
        }

        previousUserData.TraceEvent(TraceEventType.Information, 0, $"DomainNetworkStatusChangeBatchProcessor.Process(count: {args.Length}) refreshed {updates.Count}");

        if (updates.Count > 0)
        {
          session.DeployStreamAndClonePane(updates);
        }

      }
      finally
      {
        previousUserData.TraceEvent(TraceEventType.Stop, 0, $"DomainNetworkStatusChangeBatchProcessor.Process(count: {args.Length})");
      }
    }
  }
}
