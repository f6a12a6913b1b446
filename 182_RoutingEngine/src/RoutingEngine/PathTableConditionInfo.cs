/*
 * Finds or creates the through stream on the host that joins an incoming and an outgoing
 * connection. It checks that the pair meets at one host and that both the through node and the
 * destination node exist. It rejects a static destination and a non-dynamic through node. It
 * reuses an allocated through stream if one exists and otherwise asks the dynamic node to build
 * one.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal class PathTableConditionInfo : PageQueueConditionInfo
    {
        public PathTableConditionInfo(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier, AddinSetConditionInfo signalInfo)
            : base(streamingContext, signalSpecifier)
        {
            this.signalInfo = signalInfo;
        }

        /// <summary>
        /// The incoming connection must end on the host where the outgoing one starts. For example,
        /// A→B followed by B→C gives host B, while A→B followed by C→D throws.
        /// </summary>
        StreamingNode GetThroughNode(Connection incoming, Connection outgoing)
        {
            // Validate the connection combination given.
            HostID hostId = incoming.ToTerminal.HostID;
            if(hostId != outgoing.FromTerminal.HostID)
            {
                throw new ArgumentException("Invalid combination of connections");
            }

            return GetNode(hostId);
        }

        /// <summary>
        /// Each failure returns null with the reason in Result. Only a mismatched connection pair
        /// raises an exception.
        /// </summary>
        public ThroughStream GetThroughStream(Connection incoming, Connection outgoing)
        {
            StreamingNode throughNode = GetThroughNode(incoming, outgoing); 
            if(throughNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            StreamingNode destinationNode = GetNode(outgoing.ToTerminal.HostID);
            if(destinationNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The checks run in a fixed order, so a static destination reports NotSupported even
            // when the through node is also not dynamic.
            if(destinationNode is StaticStreamingNode)
            {
                Result = Result.NotSupported;
                return null;
            }

            var dynamicNode = throughNode as DynamicStreamingNode;
            if(dynamicNode == null)
            {
                Result = Result.NoStream;
                return null;
            }

            var streamsOut = signalInfo.LoadCondition as IStreamsOut;
            // The slot number is needed only when a new through stream has to be built.
            short slotNumber = streamsOut.Tx.SlotNumber;

            // Does an existing connection exist for this stream-to-stream connection?
            ThroughStream throughStream = throughNode.ThroughStreams.FirstAllocated(streamsOut, outgoing);
            if(throughStream == null)
            {
                // No existing instance. Construct a new one.
                throughStream = dynamicNode.ToggleContext(incoming, slotNumber, outgoing, streamsOut, SignalSpecifier);
            }

            // Null here means both reuse and creation failed, which is reported as
            // InsufficientResources.
            if(throughStream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }

            return throughStream;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    signalInfo = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        AddinSetConditionInfo signalInfo;
    }
}
