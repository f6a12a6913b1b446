/*
 * Refreshes routes when a streaming node registers. The constructor subscribes to
 * RegisteredStreamingNode, and each event hands the node's address to the shared RoutesRefresher.
 * Because that address is a host ID, Refresh also retries uninitialised local routes. Start and
 * Stop traces bracket the call, and the Stop event is written even when the refresh throws.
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
  internal sealed class StreamingNodeRegistrationHandler : IServerBootstrapComponent {
    private readonly RoutesRefresher _refresher;
    private static readonly SeverityTraceSource Tracer = RoutingTraceSource.Trace;

    [ImportingConstructor]
    private StreamingNodeRegistrationHandler(IRoutingContext context, RoutesRefresher refresher) {
      _refresher = refresher;
      // Refresh the routes following a streaming node when it registers.
      context.StreamManager.RegisteredStreamingNode += this.StreamManager_RegisteredStreamingNode;
    }

    /// <summary>
    /// Handles the RegisteredStreamingNode event of the StreamManager control.
    /// </summary>
    private void StreamManager_RegisteredStreamingNode(object sender, RegistrationEventArgs<HostID> e) {
      Tracer.TraceEvent(ET.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
      try {
        HostID hostId = e.Item;
        // Wrapping the HostID in an Address makes IsHostID true inside Refresh, which widens the
        // route selection.
        _refresher.Refresh(new Address(hostId));
      } finally {
        Tracer.TraceEvent(ET.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
      }
    }
  }
}
