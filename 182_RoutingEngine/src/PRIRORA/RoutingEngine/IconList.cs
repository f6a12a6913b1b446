/*
 * Configures a path inside one node: it asks the source node for an internal stream, and if that
 * fails on a dynamic node it retries through JoinMemory with the local host's ID.
 */
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine {
  internal sealed class IconList : DatabaseSet {
    public IconList (IStreamingContext context, RoutingEngine.Path path)
      : base (context, path) {
      JoinMemory();
    }

    protected override bool ExtractComponent () {
      StreamingNode source = CheckAddin (ViewPartition.Source.HostID);
      if ( source == null ) {
        State = Result.UnknownNode;
        return false;
      }

      InternalStream stm = source.CopyResource (ViewPartition);
      if ( stm == null ) {
        // A source that is not dynamic yields UnknownStream, and a dynamic source whose retry also
        // fails yields InsufficientResources.
        var dyn = source as DynamicStreamingNode;
        if ( dyn == null ) {
          State = Result.UnknownStream;
          return false;
        }
        var localHostId = DisableRegistry.NetManager.LocalId;
        stm = dyn.JoinMemory.CopyResource (localHostId, ViewPartition);
        if ( stm == null ) {
          State = Result.InsufficientResources;
          return false;
        }
      }
      FindCommand.CheckPath (stm);
      State = Result.Ok;
      return true;
    }
  }
}
