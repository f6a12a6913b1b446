/*
 * Drops routes automatically when a streaming node deregisters. The constructor subscribes to the
 * stream manager's DeregisteringStreamingNode event, and the handler passes the node's HostID to
 * DropRoutesVisitingNode. That method asks the route table for every route visiting the node and
 * drops each through the routing server, tracing before and after. The handler traces Start and
 * Stop around the work, and the Stop event is written even when dropping throws.
 */
namespace PRIRORA.RoutingEngine {
  using System.ComponentModel.Composition;
  using System.Diagnostics;

  using PRIRORA.UtilsLib.Composition;

  using ET = System.Diagnostics.TraceEventType;
  using PRIRORA.SolraLor;
  using PRIRORA.Severity;
  using PRIRORA.RoutingEngine;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class StreamingNodeDeregistrationHandler : IServerBootstrapComponent {
    private readonly IRoutingContext _context;
    private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RoutingEngine.AutoAdjustment.StreamingNodeDeregistrationHandler", SourceLevels.Information);

    [ImportingConstructor]
    private StreamingNodeDeregistrationHandler(IRoutingContext context) {
      _context = context;
      // Subscribing in the constructor means the handler is active as soon as the composition
      // container creates this shared part.
      context.StreamManager.DeregisteringStreamingNode += this.StreamManager_DeregisteringStreamingNode;
    }

    private void DropRoutesVisitingNode(HostID node) {
      var routes = _context.Routes.GetRoutesVisitingNode(node);
      // With no visiting routes, neither the start nor the finish message is traced.
      if (routes.Length == 0) {
        return;
      }

      string nodeString = node.ToDecoratedString(_context.NetManager, DecoratedStringFlags.IncludeName);
      Tracer.TraceEvent(
          ET.Information,
          0,
          $"Starting to automatically drop {routes.Length} routes due to streaming node at {nodeString} being unregistered.");
      foreach (var route in routes) {
        // Routes are dropped one at a time; an exception stops the loop and leaves the remaining
        // routes in place.
        _context.RoutingServer.DropRoute(route, "UnmakeRoutesVisitingNode");
      }

      Tracer.TraceEvent(ET.Information, 0, "Finished dropping routes.");
    }

    /// <summary>
    /// Handles the DeregisteringStreamingNode event of the StreamManager control and drops all routes visiting this host.
    /// </summary>
    private void StreamManager_DeregisteringStreamingNode(object sender, RegistrationEventArgs<HostID> e) {
      Tracer.TraceEvent(
          ET.Start,
          0,
          $"StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{e}'.");
      try {
        this.DropRoutesVisitingNode(e.Item);
      } finally {
        Tracer.TraceEvent(
            ET.Stop,
            0,
            $"StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{e}'.");
      }
    }
  }
}
