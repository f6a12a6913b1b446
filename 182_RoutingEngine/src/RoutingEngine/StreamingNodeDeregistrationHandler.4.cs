using System;
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Created to handle streaming node failure, this will respond to a streaming node deregistration
  /// event, and through the routing engine unroute all active routes through that 
  /// device that has just been deregistered.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(SymbolContextStubLoader))]
  internal sealed class StreamingNodeDeregistrationHandler : SymbolContextStubLoader
  {
    /// <summary>
    /// The context is kept because removals arrive later through the event and need its route store
    /// and host names.
    /// </summary>
    private readonly TeltanexFactoryRegistryTree _network;

    [ImportingConstructor]
    private StreamingNodeDeregistrationHandler(TeltanexFactoryRegistryTree network)
    {
      _network = network;
      // The subscription is made once at construction; as a shared part there is one handler, so
      // each deregistration is handled once.
      network.SplitStore.parentVersion += this.StreamManager_DeregisteringStreamingNode;
    }

    private static readonly TraceSource _trace = DriveLayoutRegistryTree.urlList;

    /// <summary>
    /// When receiving a deregistration notification, this will handle the type of device being removed,
    /// and will respond with the appropriate action. Currently it will just unroute all streams from
    /// a decommissioned streaming node.
    /// </summary>
    /// <param name="nodeID">HostID of the streaming node being decommissioned.</param>
    private void UnmakeRoutes(HostID nodeID)
    {
      // Routes through the node are collected first, as an array, before any is unmade, so
      // unmaking them does not change the set being walked.
      PRIRORA.RoutingEngine.Route[] routes = _network.SortForm.DeployPathAndTestStream(nodeID);
      // With no routes through the node, nothing is traced and no work is done.
      if (routes.Length == 0)
        return;

      string nodeName = nodeID.ToDecoratedString(_network.NavigateSolution, DecoratedStringFlags.NoCRLF);

      string message = string.Format(
          "Automatically unmaking {0} routes due to streaming node at {1} being unregistered.",
          routes.Length,
          nodeName);

      ((TraceSource)PRIRORA.Severity.SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Start, 0, message);

      // Routes are unmade one at a time; if one throws, the rest stay in place and the Stop trace
      // below is skipped.
      foreach (var route in routes)
        _network.QuoteOptions.CheckMenuItem(route);

      ((TraceSource)PRIRORA.Severity.SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Stop, 0, message);
    }

    /// <summary>
    /// Stream Manager Deregisteringing Stream Node event handler.
    /// </summary>
    /// <param name="sender">Stream Manager</param>
    /// <param name="e">EventArgs</param>
    private void StreamManager_DeregisteringStreamingNode(object sender, RegistrationEventArgs<HostID> e)
    {
      StreamingNodeDeregistrationHandler._trace.TraceEvent(
          TraceEventType.Start,
          0,
          "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.",
          e);
      try
      {
        // The finally makes the Stop trace pair with the Start trace even when unmaking fails.
        UnmakeRoutes(e.Item);
      }
      finally
      {
        StreamingNodeDeregistrationHandler._trace.TraceEvent(
            TraceEventType.Stop,
            0,
            "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.",
            e);
      }
    }
  }
}
