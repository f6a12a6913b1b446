/*
 * Applies a batch of network-status events to cached query results. For each subject's store in
 * the session cache, it sets IsOnline on the results tied to each event's Id. It then hands one
 * SubjectAndQueryResults per changed subject, carrying the store's FormatServerAndClearCommand, to
 * ToggleNodeAndClearCommand.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
  internal sealed class DomainNetworkStatusChangeEventProcessor
      : TypedEventProcessor<NetworkStatusEventArgs<Address>>
  {
    public DomainNetworkStatusChangeEventProcessor(System.Diagnostics.TraceSource traceSource)
      : base(traceSource)
    {
    }

    protected override void ProcessBatch(
      NetworkStatusEventArgs<Address>[] events, QuerySession session
    )
    {
      Tracer.TraceEvent
        (
          System.Diagnostics.TraceEventType.Start
          , 0
          , "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})"
          , events.Length
        );

      try
      {
        var cache = session.HideActivityAndClearCommand;
        // With no cache the method returns early, but the finally block still writes the Stop
        // trace.
        if (cache == null) return;
        var refreshed = new List<SubjectAndQueryResults>();
        foreach (var entry in cache)
        {
          var results = new List<RoutingQueryResult>();
          var store = entry.Value;
          foreach (var change in events)
          {
            var matches = store.DetachStreamAndClearCommand(change.Id).ToArray();
            if (matches.Length > 0)
            {
              // Only Online maps to true; an event with any other NetworkStatus sets IsOnline to
              // false on all its matches.
              var isOnline = change.Status == NetworkStatus.Online;
              foreach (var result in matches)
              {
                result.IsOnline = isOnline;
              }
            }
            results.AddRange(matches);
          }

          // Subjects whose store matched none of the events are left out, so only changed subjects
          // are reported.
          if (results.Count > 0)
          {
            refreshed.Add
              (
                new SubjectAndQueryResults
                  (
                    entry.Key
                    , results.ToArray()
                    , store.FormatServerAndClearCommand
                    )
              );
          }
        }
        Tracer.TraceEvent
          (
            System.Diagnostics.TraceEventType.Information
            , 0
            , ("DomainNetworkStatusChangeBatchProcessor.Process(count: {0}) refreshed {1}")
            , events.Length, refreshed.Count
          );

        // The session is called only when at least one subject changed, while the Information
        // trace above logs the refreshed count either way.
        if (refreshed.Count > 0)
        {
          session.ToggleNodeAndClearCommand(refreshed);
        }
      }
      finally
      {
        Tracer.TraceEvent
          (
            System.Diagnostics.TraceEventType.Stop
            , 0
            , "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})"
            , events.Length
          );
      }
    }
  }
}
