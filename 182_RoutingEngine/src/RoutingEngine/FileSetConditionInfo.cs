namespace PRIRORA.RoutingEngine {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.UtilsLib;
  using PRIRORA.UtilsLib.Composition;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Connections;
  using PRIRORA.RoutingEngine.Route;
  using PRIRORA.RoutingEngine.Streaming;

  /// <summary>
  /// Identifies the static chains of connections between the source and destination of a streamed signal, and nominates the dynamic nodes needed to upgrade them.
  /// </summary>
  internal sealed class FileSetConditionInfo : EphemeralObject {
    ReferenceManagerConditionInfo manager;
    ViewTypeConditionInfo[] staticChains;

    /// <summary>
    /// Constructs a new <see cref="FileSetConditionInfo"/> given the <see cref="ReferenceManagerConditionInfo"/>.
    /// </summary>
    /// <param name="manager">A <see cref="ReferenceManagerConditionInfo"/>.</param>
    public FileSetConditionInfo(ReferenceManagerConditionInfo manager) {
      // The chains are fetched before the manager field is set, so this call must use the
      // parameter rather than the field.
      var connectionChains = GetConnectionChains(manager);
      // Because we now create new _dynamic nodes_ instead of modifying the existing _static nodes_ to insert _signal type streamers_, we can't do all this
      // in a lazy manner: we have to divorce these queries from the CALLER's enumeration.
      //
      // With the old version, we could assume that anyone calling this enumeration would actually deal with it entirely before anything else could
      // happen; that is (fairly) no longer true; even within this class we have reason to want to hold onto intermediate results.
      this.manager = manager;
      // ToArray forces the query here so each ViewTypeConditionInfo is built once and kept; a lazy
      // query would build new instances on every enumeration and those would escape Dispose.
      this.staticChains = (
        from connectionChain in connectionChains
        select new ViewTypeConditionInfo(this.manager.Context, connectionChain)
      ).Where(staticChain => {
        if (staticChain.DetachIconAndDisconnectNetwork) return true;
        staticChain.Dispose();
        return false;
      })
      .ToArray();
    }
    /// <summary>
    /// Returns all internal static stream chains that might need upgrading.
    /// </summary>
    /// <param name="manager">The <see cref="ReferenceManagerConditionInfo"/>.</param>
    /// <returns>A sequence of <see cref="ConnectionID"/> arrays, each identifying an internal static stream chain.</returns>
    static IEnumerable<ConnectionID[]> GetConnectionChains(ReferenceManagerConditionInfo manager) {
      var connectionsManager = manager.Context.NetManager.Connections;
      var specifier = manager.StreamedSignalSpecifier;
      // The trailing 2 is passed through to the connection manager as given; its meaning is
      // defined there.
      var connectionChains = connectionsManager.GetConnectionChains(
        specifier.Source.HostID,
        specifier.Destination.HostID,
        specifier.Signal,
        2
      );

      // A null result is treated as a failure of the lookup itself, unlike an empty sequence,
      // which simply yields no chains.
      if (connectionChains == null) throw new ApplicationException("Got null connection chains for external path");
      return connectionChains;
    }
    TraceSource Tracer {
      get {
        return manager.Context.Trace;
      }
    }
    /// <summary>
    /// Gets all chains in enumeration order: the chains that need no upgrade first, then the upgraded chains.
    /// </summary>
    public IEnumerable<ViewTypeConditionInfo> ListFormAndDisconnectNetwork {
      get {
        // Chains needing no upgrade come first, so a usable static chain is tried before any
        // dynamic node is nominated.
        return Enumerables.Flatten(UnupgradedChains, UpgradedChains);
      }
    }

    /// <summary>
    /// Returns all static chains for which no upgrades are required, in order of ascending chain length.
    /// </summary>
    IEnumerable<ViewTypeConditionInfo> UnupgradedChains {
      get {
        // Only chains without a dynamic through node are listed here, shortest first, so the
        // fewest hops are tried before longer chains.
        var chains = from chain in staticChains
                     where chain.DynamicThroughNode == null
                     orderby chain.FreeViewAndDisconnectNetwork.Length
                     select chain;
        foreach (var staticChain in chains) {
          // The message is built lazily, so the chain is formatted only when verbose tracing is
          // on.
          TraceEvent(TraceEventType.Verbose, () => "Nominating static chain " + staticChain);
          yield return staticChain;
        }
      }
    }
    /// <summary>
    /// Returns all static chains for which upgrades are being created.
    /// </summary>
    IEnumerable<ViewTypeConditionInfo> UpgradedChains {
      // Each read of this property builds the upgrade list and nominates nodes afresh, so it
      // should be enumerated once per routing attempt.
      get {
        // NB: This is all evaluated greedily because we have to create all of the new nodes up front.

        // First, we have to determine which chains have to be upgraded.
        var chainsUpgrades = (from staticChain in staticChains
                              where staticChain.DynamicThroughNode != null
                              orderby staticChain.ProcessBookmarkAndDisconnectNetwork descending
                              select staticChain).ToArray();

        // Second, nominate the dynamic nodes required by these chains.
        var newRx = NominateDynamicNodes(ReferenceQueueConditionInfo.ProcessPlugin(chainsUpgrades));

        // This runs before the upgrades are handed out, so the trace shows every nominated node
        // even if the caller stops early.
        TraceEvent(TraceEventType.Verbose, () => $"Nominated dynamic nodes: {FormatNodes(newRx)}.");

        // Third, create upgrades which can be handed off to the caller.
        return ReferenceQueueConditionInfo.DisconnectNetwork(chainsUpgrades, newRx);
      }
    }
    /// <summary>
    /// Returns the <see cref="DynamicStreamingNode"/>s that will be required by a particular upgrade.
    /// </summary>
    /// <param name="throughNodes">The dynamic through nodes of the chains being upgraded.</param>
    /// <returns>A <see cref="HashSet{DynamicStreamingNode}"/> of dynamic nodes.</returns>
    HashSet<DynamicStreamingNode> NominateDynamicNodes(DynamicStreamingNode[] throughNodes) {
      // Each nominator may decline by returning null; the HashSet drops those and merges duplicate
      // nominations of the same node.
      var newRx = new HashSet<DynamicStreamingNode>(
        from rx in manager.Context.NodeNominators
        select rx.NominateThroughNode(throughNodes, manager.StreamedSignalSpecifier) into node
        where node != null
        select node
      );
      return newRx;
    }

    /// <summary>
    /// Taking a delegate avoids building the message string when the switch filters the event out.
    /// </summary>
    void TraceEvent(TraceEventType eventType, Func<string> message) {
      if (Tracer.Switch.ShouldTrace(eventType)) {
        Tracer.TraceEvent(
          eventType: eventType,
          id: 0,
          message: message()
        );
      }
    }
    string FormatNodes(ICollection<DynamicStreamingNode> nodes) {
      // An empty set is shown as "none" rather than as an empty string.
      return nodes.Count > 0 ? (
        from node in nodes
        select FormatNode(node)
      ).AsString(
        false, false, ", "
      ) : "none";
    }
    /// <summary>
    /// Disposal happens only on the explicit path; the base Dispose always runs, even if disposing
    /// a chain throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        if (disposing) {
          manager = null;
          if (staticChains != null) {
            // The chains are owned by this object, so they are disposed here and the array is
            // cleared to stop reuse.
            staticChains.DisposeAll();
            staticChains = null;
          }
        }
      } finally {
        base.Dispose(disposing);
      }
    }

    string FormatNode(DynamicStreamingNode node) {
      // This needs the manager, so it must not be called after Dispose has cleared it.
      return node.LocalID.ToDecoratedString(manager.Context.NetManager);
    }
  }
}
