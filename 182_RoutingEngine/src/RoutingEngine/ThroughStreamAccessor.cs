namespace PRIRORA.RoutingEngine
{
    using System;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;

    ///<summary>Provides access to the instances of a dynamic streaming node required for obtaining through streams.</summary>
    class ThroughStreamAccessor : DynamicStreamingNodeAccessor
    {
        private DiskHelperMemoryResolver allocation;

        public ThroughStreamAccessor(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier, DiskHelperMemoryResolver allocation)
            : base(context, signalSpecifier)
        {
            this.allocation = allocation;
        }

        /// <summary>Returns the streaming node at the intermediate host between the two given connections.</summary>
        /// <param name="incoming">The connection that ends at the intermediate host.</param>
        /// <param name="outgoing">The connection that starts at the intermediate host.</param>
        private StreamingNode FindIntermediateNode(Connection incoming, Connection outgoing)
        {
            // The incoming connection must end on the same host where the outgoing one starts.
            var hostId = incoming.ToTerminal.HostID;
            if (hostId != outgoing.FromTerminal.HostID)
            {
                // Thrown instead of setting Result, because mismatched connections are a caller
                // error, not a routing outcome.
                throw new ArgumentException("Invalid combination of connections");
            }
            return GetNode(hostId);
        }

        /// <summary>Looks for an already allocated through stream at the intermediate node for the provided
        /// connections, or allocates a new one.</summary>
        /// <param name="incoming">The connection that ends at the intermediate node.</param>
        /// <param name="outgoing">The connection along which the through stream is to be found/allocated.</param>
        /// <returns>
        /// The through stream that was found or allocated, or null if the required through stream couldn't be found or allocated.
        /// </returns>
        public ThroughStream GetThroughStream(Connection incoming, Connection outgoing)
        {
            var node = FindIntermediateNode(incoming, outgoing);
            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }
            var destination = GetNode(outgoing.ToTerminal.HostID);
            if (destination == null)
            {
                Result = Result.UnknownNode;
                return null;
            }
            // A through stream can't end at a static node, so this gives NotSupported rather than
            // NoStream.
            if (destination is StaticStreamingNode)
            {
                Result = Result.NotSupported;
                return null;
            }
            var dynamicNode = node as DynamicStreamingNode;
            if (dynamicNode == null)
            {
                Result = Result.NoStream;
                return null;
            }
            // Assumes the allocation's copy resource implements IStreamsOut; anything else gives
            // null and the next line throws.
            var output = allocation.CopyResource as IStreamsOut;
            var slot = output.Tx.SlotNumber;
            // An already allocated through stream on the outgoing connection is reused before a
            // new one is requested.
            var stream = node.ThroughStreams.FirstAllocated<ThroughStream>(output, outgoing);
            if (stream == null)
            {
                stream = dynamicNode.FindCondition(incoming, slot, outgoing, output, SignalSpecifier);
            }
            if (stream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }
            return stream;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    allocation = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
