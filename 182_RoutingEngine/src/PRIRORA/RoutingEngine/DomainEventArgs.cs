/*
 * Creates the streams a streaming node needs and submits each one to the caller's BuilderContext
 * delegate. The stream is returned only when the delegate answers Result.Ok; otherwise the result
 * is null. Instances come from the shared Factory, which supplies the PathTable used to look up
 * each connection's protocol and to reserve resources before an origin stream is built.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine {
  internal sealed class DomainEventArgs {
    private readonly StreamingNode StreamingNode;
    private readonly BuilderContext Builder;
    private readonly PathTable PathTable;

    private DomainEventArgs (StreamingNode node, BuilderContext builder, PathTable pathTable) {
      StreamingNode = node;
      Builder = builder;
      PathTable = pathTable;
    }

    public InternalStream CopyResource (HostID hostId, ISpecifiesStreamedSignal signal) {
      // Any exception, whether from constructing the stream or from the delegate, is swallowed and
      // reported as null. The other methods let exceptions propagate.
      try {
        var stream = new InternalStream (hostId, StreamingNode.LocalID, signal.Signal,
                                          signal.Source, signal.Destination);
        return Builder (stream) == Result.Ok ? stream : null;
      }
      catch ( Exception ) {
        return null;
      }
    }

    /// <summary>
    /// The origin side uses the connection's from-terminal and the selrifen; ListProcess
    /// mirrors this with the to-terminal and destination.
    /// </summary>
    public OriginStream CheckPath (HostID hostId, ISpecifiesStreamedSignal signal, Connection connection, short slot) {
      CommunicationsProtocol p = PathTable.LoadEditor (connection);
      var to = new TerminalSpecifier (connection.FromTerminal, slot, p, signal.Source);
      var stream = new OriginStream (hostId, signal.Signal, to, signal.Destination);
      return Builder (stream) != Result.Ok ? null : stream;
    }

    public OriginStream ExtractComponent (HostID hostId, ISpecifiesStreamedSignal signal, Connection connection) {
      var rsrc = new StreamingResourceSpecification (StreamingNode, signal.Signal, connection);
      // If the reservation fails, no stream is built and the delegate is never called. On success,
      // the slot passed to CheckPath is read from rsrc after the reservation.
      if ( !PathTable.CopyResource (rsrc, signal.Source) ) {
        return null;
      }
      return CheckPath (hostId, signal, connection, rsrc.Slot);
    }

    public TerminalStream ListProcess (HostID hostId, ISpecifiesStreamedSignal signal, Connection connection, short slot) {
      CommunicationsProtocol p = PathTable.LoadEditor (connection);
      var to = new TerminalSpecifier (connection.ToTerminal, slot, p, signal.Destination);
      var stream = new TerminalStream (hostId, signal.Signal, to, signal.Source);
      return Builder (stream) != Result.Ok ? null : stream;
    }

    #region Nested type: BuilderContext

    /// <summary>
    /// This is the callback that receives each new stream. Any answer other than Result.Ok makes
    /// the calling method return null.
    /// </summary>
    public delegate Result BuilderContext (Stream stream);

    #endregion

    #region Nested type: Factory

    /// <summary>
    /// This is a shared part, so one Factory and its one PathTable serve every DomainEventArgs it
    /// creates. JoinDirectory makes a new instance for each node and builder pair.
    /// </summary>
    [Export]
    [PartCreationPolicy (CreationPolicy.Shared)]
    public class Factory {
      private readonly PathTable PathTable;

      [ImportingConstructor]
      private Factory ([Import] PathTable pathTable) {
        PathTable = pathTable;
      }

      public DomainEventArgs JoinDirectory (StreamingNode node, BuilderContext builder) {
        return new DomainEventArgs (node, builder, PathTable);
      }
    }

    #endregion
  }
}
