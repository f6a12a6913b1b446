namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>Provides access to the instances of a dynamic streaming node required for removing origin streams and obtaining
    /// information on their removal.</summary>
    class OriginStreamRemovalAccessor : DynamicStreamingNodeAccessor
    {
        private DiskHelperMemoryResolver allocation;

        public OriginStreamRemovalAccessor(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier, DiskHelperMemoryResolver allocation)
            : base(context, signalSpecifier)
        {
            this.allocation = allocation;
        }

        /// <summary>
        /// Finds or allocates the terminal stream at the destination of the given connection.
        /// </summary>
        /// <returns>The terminal stream, or null if it couldn't be found or allocated (in which case, <see cref="P:Result"/>
        /// is updated to indicate the reason for failure).</returns>
        public TerminalStream GetTerminalStream(Connection connection)
        {
            var node = GetNode(connection.ToTerminal.HostID);
            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }
            // Same cast assumption as for through streams: the copy resource must implement
            // IStreamsOut.
            var slot = (allocation.CopyResource as IStreamsOut).Tx.SlotNumber;
            // An existing terminal stream for this slot at the destination is tried first.
            var stream = node.ListProcess(SignalSpecifier, connection, slot);
            if (stream != null)
            {
                Result = Result.Ok;
                return stream;
            }
            // A static node can't allocate, so a miss there is final.
            if (node is StaticStreamingNode)
            {
                Result = Result.NoStream;
                return null;
            }
            var dynamicNode = node as DynamicStreamingNode;

            // If the node is neither static nor dynamic, stream stays null and gives
            // InsufficientResources.
            if (dynamicNode != null)
            {
                stream = dynamicNode.JoinMemory.ListProcess(LocalHostId, SignalSpecifier, connection, slot);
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
