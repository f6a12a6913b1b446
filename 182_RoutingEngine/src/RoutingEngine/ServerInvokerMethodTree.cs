/*
 * When the stream manager registers a streaming node, asks the routes refresher to clean the
 * client at that node's host address. Start and stop trace events bracket the work. The stop event
 * is written in finally, so it appears even if CleanClient throws.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.RoutingEngine
{
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class ServerInvokerMethodTree : ServerBootstrapComponent
  {
    private readonly ImageInvokerMethodTree routesRefresher;

    /// <summary>
    /// Called by composition as a shared part; the subscription lasts as long as the stream
    /// manager.
    /// </summary>
    [ImportingConstructor]
    private ServerInvokerMethodTree(IRoutingContext context, ImageInvokerMethodTree refresher)
    {
      this.routesRefresher = refresher;
      context.StreamManager.RegisteredStreamingNode += OnRegisteredStreamingNode;
    }

    private static readonly SeverityTraceSource Tracer = RoutingTraceSource.Trace;

    private void OnRegisteredStreamingNode(object sender, RegistrationEventArgs<HostID> e)
    {
      Tracer.TraceEvent(TraceEventType.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.",
        new object[1] {e});
      try
      {
        var hostId = e.Item;
        // The registered host ID is wrapped as a host-only Address before it is passed to the
        // refresher.
        routesRefresher.CleanClient(new Address(hostId));
      }
      finally
      {
        Tracer.TraceEvent(TraceEventType.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.",
          new object[1] {e});
      }
    }
  }
}
