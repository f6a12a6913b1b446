/*
 * When a streaming node is about to be deregistered, drops every route the routing context reports
 * as visiting that node. Each route goes to RoutingServer.DropRoute with a fixed reason tag.
 * Information-level trace lines report how many routes are dropped and when dropping ends. Start
 * and stop events bracket the handler, and the stop event is written in finally.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.RoutingEngine
{
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class TemplateScopeMethodTree : ServerBootstrapComponent
  {
    private readonly IRoutingContext routingContext;

    [ImportingConstructor]
    private TemplateScopeMethodTree(IRoutingContext context)
    {
      this.routingContext = context;
      context.StreamManager.DeregisteringStreamingNode += OnDeregisteringStreamingNode;
    }

    /// <summary>
    /// Has its own trace source at Information level, separate from the shared routing tracer.
    /// </summary>
    private static readonly SeverityTraceSource Tracer =
      new SeverityTraceSource("RoutingEngine.AutoAdjustment.StreamingNodeDeregistrationHandler",
        System.Diagnostics.SourceLevels.Information);

    private void DropRoutesVisitingNode(HostID node)
    {
      var visitingNode = this.routingContext.Routes.GetRoutesVisitingNode(node);
      // When no route visits the node, nothing is dropped and no information lines are logged.
      if (visitingNode.Length == 0)
        return;
      var str = node.ToDecoratedString(this.routingContext.NetManager);
      Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("Starting to automatically drop {0} routes due to streaming node at {1} being unregistered.", visitingNode.Length, str));
      // Routes are dropped one at a time; an exception from one drop skips the rest and propagates
      // through the handler's finally.
      foreach (var route in visitingNode)
        this.routingContext.RoutingServer.DropRoute(route, "UnmakeRoutesVisitingNode");
      Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Finished dropping routes.");
    }

    private void OnDeregisteringStreamingNode(object sender, RegistrationEventArgs<HostID> e)
    {
      Tracer.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, string.Format("StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e));
      try
      {
        // Runs before the node is gone, since the event is raised while it is deregistering.
        this.DropRoutesVisitingNode(e.Item);
      }
      finally
      {
        Tracer.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, string.Format("StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e));
      }
    }
  }
}
