namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor.Connections;

    /// <summary>
    /// Routines to manage a new Node Streaming Line that goes between two nodes and through a
    /// third node.  This can be called in response to the creation of a new connection, in response
    /// to a heartbeat on an existing connection, in response to the deletion of an existing
    /// node streaming line, or as a general check to see if there is a missing node streaming line.
    /// </summary>
    internal class SymbolOptionsActivityService : SolutionTreeActivityService
    {
        #region Private Member Variables

        private TreeNodeStackActivityService treeNodeStackService;
            
        #endregion

        // ReSharper disable once SuggestBaseTypeForParameter
        public SymbolOptionsActivityService(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier, TreeNodeStackActivityService stackService) : base(streamingContext, signalSpecifier)
        {
            PriroraAssert.Assert(streamingContext != null);
            PriroraAssert.Assert(signalSpecifier != null);
            PriroraAssert.Assert(stackService != null);
            treeNodeStackService = stackService;
        }

        private StreamingNode GetAllocatingNode(Connection incoming, Connection outgoing)
        {
            PriroraAssert.Assert(incoming != null);
            PriroraAssert.Assert(outgoing != null);

            // The two connections must meet at one host: incoming ends where outgoing starts, and
            // that host allocates the through stream.
            HostID atHost = incoming.ToTerminal.HostID;
            if (atHost != outgoing.FromTerminal.HostID)
            {
                throw new System.ArgumentException("Invalid combination of connections");
            }
            return ViewConnectionAndClonePane(atHost);
        }

        public ThroughStream IncreaseNetworkAndClonePane(Connection incoming, Connection outgoing)
        {
            PriroraAssert.Assert(incoming != null);
            PriroraAssert.Assert(outgoing != null);

            // The Heartbeat connection is assumed to exist as it was used to create the Net Man connection (which we are given)
            var allocator = GetAllocatingNode(incoming, outgoing);
            if (allocator == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The far end of the outgoing connection must also be a registered node.
            var hostNode = ViewConnectionAndClonePane(outgoing.ToTerminal.HostID);
            if (hostNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // Checked before the allocator type, so a static far end reports not supported even
            // when the allocator is dynamic.
            if (hostNode is StaticStreamingNode)
            {
                Result = Result.NotSupported; // Through requests are not supported on a Static Streaming Node
                return null;
            }

            if (!(allocator is DynamicStreamingNode dynamicNode))
            {
                Result = Result.NoStream; // Hall requests are only supported on a Dynamic Streaming Node
                return null;
            }

            // The stack's action must stream out; its transmit slot is used for a new allocation.
            var thruFUA = treeNodeStackService.IncreaseAction as IStreamsOut;
            PriroraAssert.Assert(thruFUA != null);
            var thruTx = thruFUA.Tx.SlotNumber;

            // Try to allocate an additional streaming resource on our node the first thru customer
            var thruStream = allocator.ThroughStreams.FirstAllocated(thruFUA, outgoing);
            if (thruStream == null)
            {
                // Try to allocate a streaming resource on our node for the new thru customer
                thruStream = dynamicNode.ShowTemplate(incoming, thruTx, outgoing, thruFUA, SignalSpecifier);
            }
            if (thruStream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }
            return thruStream;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            // Eliminate dependency on TreeNodeStackActivityService 
            try
            {
                if (canDisposeManagedResources)
                {
                    treeNodeStackService = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
