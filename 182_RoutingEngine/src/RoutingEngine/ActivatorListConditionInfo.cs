/*
 * Builds the stream chain for a signal that crosses connections. Candidate chains of connections
 * are tried in turn, and each connection in a chain becomes a stream appended to ListBuilder, with
 * State recording the outcome. The first chain whose streams all configure is used. A failed
 * chain's partial streams are discarded before the next chain is tried.
 */
namespace PRIRORA.RoutingEngine {
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.UtilsLib;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Connections;
  using PRIRORA.RoutingEngine;
  using PRIRORA.RoutingEngine.Route;
  using PRIRORA.RoutingEngine.Streaming;

  internal sealed class ActivatorListConditionInfo : BuilderInfoConditionInfo {
    public ActivatorListConditionInfo(IStreamingContext context, Path path) : base(context, path) {
      NavigateCondition();
    }

    #region Protected Methods (1)

    /// <summary>
    /// FileSetConditionInfo yields chains needing no upgrade before upgraded ones. Where is lazy,
    /// so TryChain runs one chain at a time and stops at the first success. Both helpers are
    /// disposed on either return.
    /// </summary>
    protected override bool CheckMenu() {
      using (var manager = new ReferenceManagerConditionInfo(this.CloseAspect, GenerateContext)) {
        using (var candidates = new FileSetConditionInfo(manager)) {
          foreach (var selectedPath in candidates.ListFormAndDisconnectNetwork.Where(p => TryChain(p))) {
            CloseAspect.Trace.TraceEvent(
              TraceEventType.Verbose,
              0,
              "ExternallyStreamedSignal.ConfigureStreaming: succeeded on {0}.",
              selectedPath
            );
            return true;
          }
        }
      }
      CloseAspect.Trace.TraceEvent(
        TraceEventType.Warning,
        0,
        "ExternallyStreamedSignal.ConfigureStreaming: failed to find any valid chain of connections."
      );
      return false;
    }

    #endregion
    bool TryChain(ViewTypeConditionInfo chain) {
      var activeConnections = chain.PrintOptionsAndDisconnectNetwork;
      // A chain with no connections cannot be streamed, so it is reported as NoPath.
      if (activeConnections.Length == 0) {
        State = Result.NoPath;
        return false;
      }

      var jobDone = false;
      try {
        // Each connection pairs with its successor. For connections A, B, C the calls are
        // origin(A,B), through(A,B), through(B,C), terminal(C). A single connection A gives
        // origin(A,null) then terminal(A).
        for (var i = 0; i < activeConnections.Length; i++) {
          var fromConn = activeConnections[i];
          var nextIndex = i + 1;
          var toConn = activeConnections.Length > nextIndex ? activeConnections[nextIndex] : null;

          if (i == 0) {
            if (!ConfigureOrigin(fromConn, toConn)) {
              return false;
            }
          }

          if (toConn != null) {
            if (!ConfigureThrough(fromConn, toConn)) {
              return false;
            }
          } else {
            if (!ConfigureTerminal(fromConn)) {
              return false;
            }
          }
        }
        jobDone = true;
      } finally {
        if (!jobDone) {
          ListBuilder.CheckMenu();
        }
      }
      // State holds the result of the last configure step.
      return State == Result.Ok;
    }

    /// <summary>
    /// Each Configure method follows one pattern. A short-lived manager builds the stream for its
    /// leg. A null stream copies the manager's Result into State and fails; otherwise the stream is
    /// appended and State is set to Ok.
    /// </summary>
    bool ConfigureOrigin(Connection fromConnection, Connection toConnection) {
      using (var manager = new ConfigLayoutConditionInfo(CloseAspect, GenerateContext)) {
        var stream = manager.RebuildDiskAndDisconnectNetwork(fromConnection, toConnection);
        if (stream == null) {
          State = manager.Result;
          return false;
        }
        ListBuilder.FormatLine(stream);
      }
      State = Result.Ok;
      return true;
    }

    /// <summary>
    /// Builds the stream between two adjacent connections. This manager also receives ListBuilder.
    /// </summary>
    bool ConfigureThrough(Connection fromConnection, Connection toConnection) {
      using (var manager = new PathTableConditionInfo(CloseAspect, GenerateContext, ListBuilder)) {
        var stream = manager.GenerateMenuItemAndDisconnectNetwork(fromConnection, toConnection);
        if (stream == null) {
          State = manager.Result;
          return false;
        }
        ListBuilder.FormatLine(stream);
      }
      State = Result.Ok;
      return true;
    }

    /// <summary>
    /// Builds the final leg from the last connection. This manager also receives ListBuilder.
    /// </summary>
    bool ConfigureTerminal(Connection connection) {
      using (var manager = new MemoryLoaderConditionInfo(CloseAspect, GenerateContext, ListBuilder)) {
        var stream = manager.EditToolboxAndDisconnectNetwork(connection);
        if (stream == null) {
          State = manager.Result;
          return false;
        }
        ListBuilder.FormatLine(stream);
      }
      State = Result.Ok;
      return true;
    }
  }
}
