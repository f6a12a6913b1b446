/*
 * Handles a batch of LayersEventArgs<Address> by making one call to the session's
 * DetachAssemblyAndClonePane, whatever the batch holds. The call sits between Start and Stop trace
 * events that log the batch length.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Helpers
{
  internal sealed class LayersEventArgsProcessor
    : ReferenceTableActivityService<LayersEventArgs<Address>>
  {
    public LayersEventArgsProcessor(TraceSource traceSource)
      : base(traceSource)
    {
    }

    protected override void DetachVectorAndClonePane(LayersEventArgs<Address>[] categoryHeader, QuerySession containerInstance)
    {
      previousUserData.TraceEvent(TraceEventType.Start, 0, "{0}.Process(count: {1})", ReduceDomainAndClonePane, categoryHeader.Length);
      // The finally block emits Stop even if the session call throws.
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
