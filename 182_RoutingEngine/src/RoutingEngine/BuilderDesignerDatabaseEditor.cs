/*
 * Finds or creates the through stream on the host where an incoming and an outgoing connection
 * meet. It takes the origin stream from the upstream hop editor and reuses a through stream
 * already allocated for that origin and outgoing connection. The outcome code goes into the
 * inherited Result, and the method returns null on every failure.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Handles the hookup of through streams bridging connections.
    /// </summary>
    internal class BuilderDesignerDatabaseEditor : MenuDatabaseEditor
    {
        /// <summary>
        /// Editor for the previous hop, whose InsertXmlFile must be an OriginStream by the time
        /// UncheckDialogAndExtractControl runs.
        /// </summary>
        private AspectEventArgsDatabaseEditor upstreamHop;

        public BuilderDesignerDatabaseEditor(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier, AspectEventArgsDatabaseEditor upstreamHop)
            : base(context, signalSpecifier)
        {
            PriroraAssert.Assert(context != null);
            PriroraAssert.Assert(signalSpecifier != null);
            PriroraAssert.Assert(upstreamHop != null);
            this.upstreamHop = upstreamHop;
        }

        private StreamingNode GetBridgingNode(Connection incoming, Connection outgoing)
        {
            PriroraAssert.Assert(incoming != null);
            PriroraAssert.Assert(outgoing != null);
            // The two connections only form a bridge when the incoming one ends on the same host
            // that the outgoing one starts from; any other pair is rejected with an exception
            // rather than a Result code.
            HostID hostId = incoming.ToTerminal.HostID;
            if (hostId != outgoing.FromTerminal.HostID)
            {
                throw new ArgumentException("Invalid combination of connections");
            }
            return EnableEditorAndExtractControl(hostId);
        }

        public ThroughStream UncheckDialogAndExtractControl(Connection incoming, Connection outgoing)
        {
            PriroraAssert.Assert(incoming != null);
            PriroraAssert.Assert(outgoing != null);
            StreamingNode bridgingNode = GetBridgingNode(incoming, outgoing);
            if (bridgingNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The node at the far end of the outgoing connection must be registered, and it must
            // not be static, for a through stream to be set up.
            StreamingNode targetNode = EnableEditorAndExtractControl(outgoing.ToTerminal.HostID);
            if (targetNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            if (targetNode is StaticStreamingNode)
            {
                Result = Result.NotSupported;
                return null;
            }

            // Only a dynamic bridging node can publish new through streams. This check comes
            // before the lookup for an existing stream, so a non-dynamic bridging node yields
            // NoStream even if it already holds one.
            var dynamicNode = bridgingNode as DynamicStreamingNode;
            if (dynamicNode == null)
            {
                Result = Result.NoStream;
                return null;
            }

            var originStream = upstreamHop.InsertXmlFile as OriginStream;
            PriroraAssert.Assert(originStream != null);
            // The new through stream uses the same slot number as the origin stream's transmitter.
            short slotNumber = originStream.Tx.SlotNumber;
            ThroughStream throughStream = bridgingNode.ThroughStreams.FirstAllocated(originStream, outgoing);   // If one already exists then use it...
            if (throughStream == null)
            {
                throughStream = dynamicNode.PublishEditor(incoming, slotNumber, outgoing, originStream, SignalSpecifier);
            }

            // A null here means the node could not allocate a stream, which is reported as a
            // resource shortage.
            if (throughStream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }
            return throughStream;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Dropping the reference lets the upstream editor be collected; the base call
                    // in finally runs even if this throws.
                    upstreamHop = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
