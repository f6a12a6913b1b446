/*
 * Turns the connection chains between a streamed signal's source and destination hosts into
 * candidate routes, and hands them out in a fixed order of preference. The constructor wraps each
 * chain in a DockingPaneSet and keeps only the usable ones. AddFunctionAndJoinDirectory yields
 * static routes first, then dynamic routes passed to JoinDirectory together with the through-nodes
 * chosen by the context's nominators. Disposing the resolver disposes every kept route.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
  internal sealed class DeviceResolver : DisposableObject {
    private EditorInfoMemoryResolver PathInfo;
    private DockingPaneSet[] Routes;

    public DeviceResolver (EditorInfoMemoryResolver pathInfo) {
      // Chains are fetched before any field is set, so a null result throws out of the
      // constructor. The ToArray below runs the filter once, so every later enumeration reuses the
      // same kept instances.
      IEnumerable<ConnectionID[]> connectionIdsSequence = GetConnectionChains (pathInfo);
      PathInfo = pathInfo;
      // Only routes whose ChangeServerAndJoinDirectory is true are kept; routes failing it are
      // disposed and never offered.
      Routes = connectionIdsSequence.Select (ids => new DockingPaneSet (pathInfo.Context, ids)).Where (r => {
        if ( r.ChangeServerAndJoinDirectory ) return true;
        r.Dispose ();
        return false;
      }).ToArray ();
    }


    private static IEnumerable<ConnectionID[]> GetConnectionChains (EditorInfoMemoryResolver pathInfo) {
      ConnectionsManager cm = pathInfo.Context.NetManager.Connections;
      ISpecifiesStreamedSignal ss = pathInfo.StreamedSignalSpecifier;
      ConnectionID[][] chains = cm.GetConnectionChains (ss.Source.HostID, ss.Destination.HostID, ss.Signal, 2);
      if (chains == null) {
        throw new ApplicationException ("Got null connection chains for external path");
      }
      return chains;
    }

    private TraceSource Trace {
      get { return PathInfo.Context.Trace; }
    }

    public IEnumerable<DockingPaneSet> AddFunctionAndJoinDirectory {
      get {
        // DynamicRoutes is a plain getter, so reading this property sorts the dynamic routes and
        // runs node nomination at once. StaticRoutes is an iterator, so it only runs and logs as
        // the caller pulls items.
        return Enumerables.Flatten (StaticRoutes, DynamicRoutes);
      }
    }
    private IEnumerable<DockingPaneSet> StaticRoutes {
      get {
        // Routes are sorted ascending by the length of EditTeltanexAndJoinDirectory, so a route
        // with 2 elements is offered before one with 3. Ties keep their order in Routes because
        // LINQ ordering is stable.
        foreach ( DockingPaneSet r in from rs in Routes where rs.DynamicThroughNode == null orderby rs.EditTeltanexAndJoinDirectory.Length select rs ) {
          Log (TraceEventType.Verbose, () => ("Nominating static chain " + r));
          yield return r;
        }
      }
    }
    private IEnumerable<DockingPaneSet> DynamicRoutes {
      get {
        // The result is materialised once because the same sorted array feeds both ProcessIcon and
        // JoinDirectory.
        var sortedDynamicRoutes = (from rs in Routes where rs.DynamicThroughNode != null orderby rs.FreeImageAndJoinDirectory descending select rs).ToArray ();
        HashSet<DynamicStreamingNode> nominatedNodes = NominateNodes (sortedDynamicRoutes.ProcessIcon ());
        Log (TraceEventType.Verbose, () => (string.Format ("Nominated dynamic nodes: {0}.", DescribeNodes (nominatedNodes))));
        return sortedDynamicRoutes.JoinDirectory (nominatedNodes);
      }
    }
    private HashSet<DynamicStreamingNode> NominateNodes (DynamicStreamingNode[] candidates) {
      // Every nominator is asked with the same candidates and signal. Null answers are dropped, so
      // having no nominators, or only null answers, gives an empty set.
      IEnumerable<DynamicStreamingNode> nodes = from nm in PathInfo.Context.NodeNominators select nm.NominateThroughNode (candidates, PathInfo.StreamedSignalSpecifier);
      return new HashSet<DynamicStreamingNode> (nodes.WhereNotNull ().Distinct ());
    }

    private void Log (TraceEventType eventType, Func<string> message) {
      if ( Trace.Switch.ShouldTrace (eventType) ) {
        Trace.TraceEvent (eventType, 0, message ());
      }
    }

    private string DescribeNodes (ICollection<DynamicStreamingNode> nodes) {
      return nodes.Count <= 0 ? "none" : nodes.Select (DescribeNode).AsString ();
    }

    /// <summary>
    /// Routes is set to null after disposal so that a repeated call skips it. The base dispose runs
    /// in the finally block even if a route's Dispose throws.
    /// </summary>
    protected override void Dispose (bool canDisposeManagedResources) {
      try {
        if ( canDisposeManagedResources ) {
          PathInfo = null;
          var cs = Routes;
          if ( cs != null ) {
            cs.DisposeAll ();
            Routes = null;
          }
        }
      }
      finally {
        base.Dispose (canDisposeManagedResources);
      }
    }

    private string DescribeNode (DynamicStreamingNode node) {
      return node.LocalID.ToDecoratedString (PathInfo.Context.NetManager, DecoratedStringFlags.Type);
    }
  }
}
