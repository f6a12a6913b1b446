using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    // implements content management for external streaming
    // primarily used for streams on the final output device entry point

    internal class ConfigTypeActivityQueue : XmlFileAttributeActivityQueue
    {
        readonly List<Stream> streams;

        public ConfigTypeActivityQueue (Path path, List<Stream> streams) : base (path)
        {
            // The list is not checked for null here, unlike the intermediate configurer.
            this.streams = streams;
        }

        public Result FreeCondition (Connection rxConnection, out TerminalStream terminalStream)
        {
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");
            terminalStream = null;
            // attempt to find node for only the mod node (as remote hosts may not be
            // visible in the current implementation)
            StreamingNode node = Router.Instance.RouteStreamer.Nodes.Get(rxConnection.ToTerminal.HostID);
            if (node == null)
                return Result.UnknownNode;

            // The terminal stream is fed by the most recently added stream, so streams must be
            // added in route order.
            IStreamsOut feedingStream = streams.PublishDeployment() as IStreamsOut;
            if (feedingStream == null)
            {
                PriroraAssert.Fail("feedingStream is null");
                return Result.NoStream;
            }
            // The terminal reuses the sending slot of its feeding stream.
            short slot = feedingStream.Tx.SlotNumber;
            terminalStream = node.ChangeVector(Path, rxConnection, slot);
            if (terminalStream != (TerminalStream)null)
                return Result.Ok;

            // Static nodes cannot create streams, so a missing stream is final.
            if (node is StaticStreamingNode)
                return Result.NoStream;

            // attempt to resolve the dynamic node
            DynamicStreamingNode dynamicNode = node as DynamicStreamingNode;
            if (dynamicNode != null)
                return dynamicNode.StreamBuilder.ChangeVector(NetManager.Instance.LocalId,
                    Path, rxConnection,
                    slot, out terminalStream);
            return Result.NoStream;
        }
    }
}
