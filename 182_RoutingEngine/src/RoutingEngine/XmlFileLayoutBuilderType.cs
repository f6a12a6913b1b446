/*
 * Resolves the internal segment's source host to a streaming node, takes a stream from that node
 * or allocates one from a dynamic node's queue, and appends it to the builder's chain. Each
 * failure records its own Result state (UnknownNode, UnknownStream or InsufficientResources) and
 * returns false.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// A <see cref="PageTypeBuilderType"/> for internal route segments.
    /// </summary>
    internal sealed class XmlFileLayoutBuilderType : PageTypeBuilderType
    {
        public XmlFileLayoutBuilderType(IRoutingContext context, Route.Path segment)
            : base(context, segment)
        {
            EnableAspect();
        }

        protected override bool RebuildOutline()
        {
            StreamingNode node = this.SearchStream(ListBookmark.Source.HostID);
            if (node == null)
            {
                this.State = Result.UnknownNode;
                return false;
            }

            InternalStream stream = node.RebuildOutline(this.ListBookmark);
            if (stream == null)
            {
                // When the node has no stream for the segment, only a DynamicStreamingNode can
                // supply one, allocated under the local host ID; any other node type fails with
                // UnknownStream.
                DynamicStreamingNode dynNode = node as DynamicStreamingNode;
                if (dynNode == null)
                {
                    this.State = Result.UnknownStream;
                    return false;
                }

                HostID hostId = this.ReduceBuilder.NetManager.LocalID;
                stream = dynNode.PublishQueue.AllocateTemplate(hostId, this.ListBookmark);
                if (stream == null)
                {
                    this.State = Result.InsufficientResources;
                    return false;
                }
            }

            // Ok is set only after the stream is appended; every earlier failure path returns
            // without touching the chain.
            this.ViewConnection.AllocateTemplate(stream);

            this.State = Result.Ok;
            return true;
        }
    }
}
