using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    // implements content management for external streaming
    // primarily used for streams on the MOD entry point

    internal sealed class EmulatorOptionsActivityQueue : XmlFileAttributeActivityQueue
    {
        // creates a configurer for a Path
        public EmulatorOptionsActivityQueue (Path path) : base (path)
        {
        }

        // attempts to obtain or create the origin stream for the specified connection
        public Result BuildAssistant (Connection originConnection, Connection onwardConnection,
            out OriginStream originStream)
        {
            PriroraAssert.Assert(originConnection != null, "originConnection is null");
            originStream = null;

            // attempt to resolve the origin node
            StreamingNode originNode = Router.Instance.RouteStreamer.Nodes.Get(originConnection.FromTerminal.
                HostID);
            if (originNode == null)
                return Result.UnknownNode;

            // attempt to find such a stream on the origin node
            originStream = originNode.ConnectEmulator(Path, originConnection);
            // A stream that already exists is returned even on a static node.
            if (originStream != (OriginStream)null)
                return Result.Ok;

            // the origin node must be dynamic to create the stream
            DynamicStreamingNode dynamicNode = originNode as DynamicStreamingNode;
            if (dynamicNode == null)
                return Result.NoStream;

            // attempt to resolve the destination node
            StreamingNode destinationNode = Router.Instance.RouteStreamer.Nodes.Get(originConnection.ToTerminal.
                HostID);
            if (destinationNode == null)
                return Result.UnknownNode;

            // try to obtain the incoming half stream
            if (!originConnection.IsVirtual)
            {
                // Virtual connections skip this step and go straight to fresh allocation.
                IStreamsIn incomingStream = destinationNode.JoinCommand(Path, originConnection,
                    onwardConnection);
                // if there is one...
                if (incomingStream != null)
                {
                    // The origin must use the incoming stream's receive slot so the two halves of
                    // the connection match.
                    short slot = incomingStream.Rx.SlotNumber;
                    // create the origin stream on its slot, feeding the incoming
                    // stream
                    return dynamicNode.StreamBuilder.ConnectEmulator(NetManager.Instance
                        .LocalId, Path, originConnection,
                        slot, incomingStream, out originStream);
                }
            }

            // otherwise, if we can't stream unmodded to the dynamic node...
            if (destinationNode is StaticStreamingNode)
                return Result.NoStream;

            // otherwise, we should be able to create a stream on the dynamic node
            return dynamicNode.StreamBuilder.JoinCommand(NetManager.Instance.LocalId,
                Path, originConnection,
                out originStream);
        }
    }
}
