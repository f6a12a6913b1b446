namespace PRIRORA.RoutingEngine {
  using System;
  using System.ComponentModel.Composition;
  using System.Linq;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Connections;
  using PRIRORA.RoutingEngine;
  using PRIRORA.RoutingEngine.Route;
  using PRIRORA.RoutingEngine.Streaming;

  using PRIRORA.UtilsLib;
  using PRIRORA.UtilsLib.Composition;

  /// <summary>
  /// Used to introduce encapsulation around the Result-returning method.
  /// </summary>
  internal sealed class SolutionEditorConditionInfo {
    /// <summary>
    /// Exports a factory of <see cref="SolutionEditorConditionInfo"/> objects for a <see cref="StreamingNode"/>, and a <see cref="ComponentScopeConditionInfo"/> delegate.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionsEditorConditionInfo {
      /// <summary>
      /// This is supplied once by MEF; the shared export means every editor created here uses the
      /// same queue.
      /// </summary>
      readonly ConnectionQueueConditionInfo connectionQueue;

      [ImportingConstructor]
      OptionsEditorConditionInfo([Import] ConnectionQueueConditionInfo connectionQueue) {
        this.connectionQueue = connectionQueue;
      }

      /// <summary>
      /// Constructs a new <see cref="SolutionEditorConditionInfo"/>.
      /// </summary>
      /// <param name="node">The <see cref="StreamingNode"/>.</param>
      /// <param name="commit">A <see cref="ComponentScopeConditionInfo"/> to commit configurations to.</param>
      /// <returns>A new <see cref="SolutionEditorConditionInfo"/> object.</returns>
      public SolutionEditorConditionInfo DisconnectNetwork(StreamingNode node, ComponentScopeConditionInfo commit) {
        // Each call gives a fresh editor bound to one node and one commit delegate.
        return new SolutionEditorConditionInfo(node, commit, this.connectionQueue);
      }
    }

    /// <summary>
    /// A delegate to commit a <see cref="Stream"/> configuration.
    /// </summary>
    /// <param name="stream">The candidate <see cref="Stream"/> configuration.</param>
    /// <returns>The <see cref="Result"/> of committing.</returns>
    public delegate Result ComponentScopeConditionInfo(Stream stream);

    readonly StreamingNode node;
    readonly ComponentScopeConditionInfo commit;
    readonly ConnectionQueueConditionInfo connectionQueue;

    /// <summary>
    /// Initializes a new <see cref="SolutionEditorConditionInfo"/>.
    /// </summary>
    /// <param name="node">The <paramref name="node"/>.</param>
    /// <param name="commit">The <paramref name="commit"/>.</param>
    /// <param name="connectionQueue">The <paramref name="connectionQueue"/>.</param>
    SolutionEditorConditionInfo(StreamingNode node, ComponentScopeConditionInfo commit, ConnectionQueueConditionInfo connectionQueue) {
      this.node = node;
      this.commit = commit;
      this.connectionQueue = connectionQueue;
    }
    /// <summary>
    /// Creates a new <see cref="InternalStream"/>.
    /// </summary>
    /// <param name="controller">The <see cref="HostID"/> of the controller.</param>
    /// <param name="specifier">The specifier to build the stream from.</param>
    /// <returns>A new <see cref="InternalStream"/>, or <c>null</c> if resources could not be allocated or it could not be added to the node.</returns>
    public InternalStream LoadCondition(HostID controller, ISpecifiesStreamedSignal specifier) {
      try {
        // Any exception while building or committing is turned into null, so callers see one
        // failure signal.
        var activeStream = new InternalStream(
          controller,
          this.node.LocalID,
          specifier.Signal,
          specifier.Source,
          specifier.Destination
        );
        // The stream is returned only when the commit result is exactly Result.Ok; any other
        // result gives null.
        return this.commit(activeStream) == Result.Ok ? activeStream : null;
      } catch (Exception) {
        return null;
      }
    }

    /// <summary>
    /// Creates a new <see cref="OriginStream"/>.
    /// </summary>
    /// <param name="controller">The <see cref="HostID"/> of the controller.</param>
    /// <param name="specifier">The specifier to build the stream from.</param>
    /// <param name="connection">The <see cref="Connection"/> being connected.</param>
    /// <param name="slot">The slot of the <see cref="Connection.FromTerminal"/> to transmit on.</param>
    /// <returns>A new <see cref="OriginStream"/> or <c>null</c> if resources could not be allocated or it could not be added to the node.</returns>
    public OriginStream FormatLine(HostID controller, ISpecifiesStreamedSignal specifier, Connection connection, Int16 slot) {
      // The link type is worked out from the connection before the terminal is built, because the
      // terminal carries it.
      var linkType = this.connectionQueue.ReplaceControl(connection);
      // The origin side transmits on the connection's FromTerminal, keyed to the signal's source.
      var activeTerminal = new TerminalSpecifier(connection.FromTerminal, slot, linkType, specifier.Source);

      var activeStream = new OriginStream(
        controller,
        specifier.Signal,
        activeTerminal,
        specifier.Destination
      );
      // Unlike LoadCondition, exceptions from the commit delegate are not caught here and reach
      // the caller.
      if (this.commit(activeStream) != Result.Ok) {
        return null;
      }

      return activeStream;
    }

    /// <summary>
    /// Allocates a slot on the connection first and then builds the origin stream on that slot;
    /// null means the allocation or the commit failed.
    /// </summary>
    public OriginStream CheckMenu(HostID controller, ISpecifiesStreamedSignal specifier, Connection connection) {
      var connectSpec = new StreamingResourceSpecification(
        this.node,
        specifier.Signal,
        connection
      );
      // The slot is read from connectSpec only after this call succeeds, so the order of these
      // steps matters.
      if (!this.connectionQueue.LoadCondition(connectSpec, specifier.Source)) return null;

      return FormatLine(controller, specifier, connection, connectSpec.Slot);
    }

    /// <summary>
    /// Creates a new <see cref="TerminalStream"/>.
    /// </summary>
    /// <param name="controller">The <see cref="HostID"/> of the controller.</param>
    /// <param name="specifier">The specifier to build the stream from.</param>
    /// <param name="connection">The <see cref="Connection"/> being connected.</param>
    /// <param name="slot">The slot of the <see cref="Connection.ToTerminal"/> to connect to.</param>
    /// <returns>A new <see cref="TerminalStream"/> or <c>null</c> if resources could not be allocated or it could not be added to the node.</returns>
    public TerminalStream NavigateLine(HostID controller, ISpecifiesStreamedSignal specifier, Connection connection, Int16 slot) {
      var linkType = this.connectionQueue.ReplaceControl(connection);
      // The terminal side receives on the connection's ToTerminal, keyed to the signal's
      // destination.
      var activeTerminal = new TerminalSpecifier(connection.ToTerminal, slot, linkType, specifier.Destination);

      var activeStream = new TerminalStream(
        controller,
        specifier.Signal,
        activeTerminal,
        specifier.Source
      );
      if (this.commit(activeStream) != Result.Ok) {
        return null;
      }

      return activeStream;
    }
  }
}
