/*
 * Applies a batch of name-change events to every query held by a session. For each query, results
 * matching each event's Id have their DisplayName set to that event's NewName. Per-subject sets of
 * changed results are collected and handed back to the session in one DeployStreamAndClonePane
 * call. Start, Information and Stop trace events bracket the work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Helpers
{
  internal sealed class NameChangedEventArgsProcessor
    : ReferenceTableActivityService<NameChangedEventArgs<Address>>
  {
    public NameChangedEventArgsProcessor(TraceSource traceSource)
      : base(traceSource)
    {
    }

    protected override void DetachVectorAndClonePane(NameChangedEventArgs<Address>[] categoryHeader, QuerySession containerInstance)
    {
      previousUserData.TraceEvent(TraceEventType.Start, 0, "DomainNameChangeBatchProcessor.Process(count: {0})", categoryHeader.Length);
      try
      {
        var queries = containerInstance.DisposeStreamAndClonePane;
        // With no queries the method returns early, and the finally block still emits Stop.
        if (queries == null) return;
        var changedResults = new List<SubjectAndQueryResults>();
        foreach (var subjectQuery in queries)
        {
          var changedItems = new List<RoutingQueryResult>();
          var query = subjectQuery.Value;
          foreach (var domainNameChangedEventArgse in categoryHeader)
          {
            // ToArray runs the lookup once, so the DisplayName loop and AddRange work on the same
            // set of results.
            var results = query.FormatBuilderAndClonePane(domainNameChangedEventArgse.Id).ToArray();
            if (results.Length > 0)
            {
              foreach (var result in results)
                result.DisplayName = domainNameChangedEventArgse.NewName;
            }
            changedItems.AddRange(results);
          }
          // Subjects with no matches are left out: with two queries where only one matches an
          // event, one entry is added.
          if (changedItems.Count > 0)
            changedResults.Add(new SubjectAndQueryResults(subjectQuery.Key, changedItems.ToArray(),
              query.ExitSolutionAndClonePane));
        }
        previousUserData.TraceEvent(TraceEventType.Information, 0, 
          "DomainNameChangeBatchProcessor.Process(count: {0}) refreshed {1}",
            categoryHeader.Length, changedResults.Count);
        // The session is called only when at least one subject changed.
        if (changedResults.Count > 0)
          containerInstance.DeployStreamAndClonePane(changedResults);
      }
      finally
      {
        previousUserData.TraceEvent(TraceEventType.Stop, 0, "DomainNameChangeBatchProcessor.Process(count: {0})", categoryHeader.Length);
      }
    }
  }
}
