/*
 * Sets up a signal path that crosses hosts by trying candidate connection chains until one can be
 * configured end to end. ExtractComponent takes routes from a DeviceResolver in its preferred
 * order and stops at the first one TryRoute accepts. TryRoute configures an origin stream, a
 * through stream for each adjacent pair of hops and a terminal stream, registering each one with
 * FindCommand. State holds the Result of the last step tried.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine {
  internal sealed class ExternalPath : DatabaseSet {
    public ExternalPath (IStreamingContext context, RoutingEngine.Path path)
      : base (context, path) {
      JoinMemory();
    }

    protected override bool ExtractComponent () {
      using ( var editor = new EditorInfoMemoryResolver (DisableRegistry, ViewPartition) ) {
        using ( var routeResolver = new DeviceResolver (editor) ) {
          // Returning from inside the using blocks disposes the resolver, and with it every route,
          // before the caller sees true.
          foreach ( DockingPaneSet r in from r in routeResolver.AddFunctionAndJoinDirectory where TryRoute (r) select r ) {
            DisableRegistry.Trace.TraceEvent (TraceEventType.Verbose, 0,
                                    "ExternallyStreamedSignal.ConfigureStreaming: succeeded on {0}.", r);
            return true;
          }
        }
      }
      DisableRegistry.Trace.TraceEvent (TraceEventType.Warning, 0,
                              "ExternallyStreamedSignal.ConfigureStreaming: failed to find any valid chain of connections.");
      return false;
    }

    private bool TryRoute (DockingPaneSet route) {
      Connection[] chain = route.ShowGroupAndJoinDirectory;

      if ( chain.Length == 0 ) {
        State = Result.NoPath;
        return false;
      }

      // This is set only once every hop is configured. Any early return or exception leaves it
      // false, so the finally block calls FindCommand.ExtractComponent on the partly configured
      // chain.
      bool tearDown = false;
      try {
        // For the chain [A, B, C] the calls are ConfigureOrigin(A, B), ConfigureThrough(A, B),
        // ConfigureThrough(B, C), then ConfigureTerminal(C). For [A] they are ConfigureOrigin(A,
        // null) then ConfigureTerminal(A).
        for ( int i = 0; i < chain.Length; ++i ) {
          Connection hopA = chain[i];
          int j = i + 1;
          Connection hopB = chain.Length > j ? chain[j] : null;

          if ( i == 0 && !ConfigureOrigin (hopA, hopB) ) {
            return false;
          }

          if ( hopB != null ) {
            if ( ConfigureThrough (hopA, hopB) ) continue;
            return false;
          }

          if ( !ConfigureTerminal (hopA) ) return false;
        }
        tearDown = true;
      }
      finally {
        if ( !tearDown ) FindCommand.ExtractComponent ();
      }
      return State == Result.Ok;
    }

    private bool ConfigureOrigin (Connection first, Connection next) {
      using ( var c = new ComponentSerializerMemoryResolver (DisableRegistry, ViewPartition) ) {
        OriginStream stm = c.PublishPluginAndJoinDirectory (first, next);
        if ( stm == null ) {
          // On failure, State takes the resolver's own Result so the caller can see why, and no
          // stream is registered.
          State = c.Result;
          return false;
        }
        FindCommand.CheckPath (stm);
      }
      State = Result.Ok;
      return true;
    }

    private bool ConfigureThrough (Connection incoming, Connection outgoing) {
      using ( var r = new DeviceQueueMemoryResolver (DisableRegistry, ViewPartition, FindCommand) ) {
        ThroughStream stm = r.RemoveStreamAndJoinDirectory (incoming, outgoing);
        if ( stm == null ) {
          State = r.Result;
          return false;
        }
        FindCommand.CheckPath (stm);
      }
      State = Result.Ok;
      return true;
    }

    private bool ConfigureTerminal (Connection last) {
      using ( var r = new ResourceStackMemoryResolver (DisableRegistry, ViewPartition, FindCommand) ) {
        TerminalStream stm = r.OrderPageAndJoinDirectory (last);
        if ( stm == null ) {
          State = r.Result;
          return false;
        }
        FindCommand.CheckPath (stm);
      }
      State = Result.Ok;
      return true;
    }
  }
}
