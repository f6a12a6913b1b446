/*
 * Handles a batch of DomainGroupingEventArgs for a query session by making one call to the
 * session's DetachAssemblyAndClonePane, whatever the batch holds. Start and Stop trace events
 * around the call record the batch length.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Helpers
{
  internal sealed class DomainGroupingEventArgsProcessor
    : ReferenceTableActivityService<DomainGroupingEventArgs>
  {
    public DomainGroupingEventArgsProcessor(TraceSource traceSource)
      : base(traceSource)
    {
    }

    protected override void DetachVectorAndClonePane(DomainGroupingEventArgs[] categoryHeader, QuerySession containerInstance)
    {
      previousUserData.TraceEvent(TraceEventType.Start, 0, "{0}.Process(count: {1})", ReduceDomainAndClonePane, categoryHeader.Length);
      // The finally block pairs the Stop event with Start even when the session call throws.
      try
      {
        containerInstance.DetachAssemblyAndClonePane();
      }
      finally
      {
        previousUserData.TraceEvent(TraceEventType.Stop, 0, "{0}.Process(count: {1})", ReduceDomainAndClonePane, categoryHeader.Length);
      }
    }
  }
}
