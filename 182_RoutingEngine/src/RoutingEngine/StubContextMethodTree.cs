/*
 * Builds a path that only needs a stream on the source host's node. It reuses an internal stream
 * the node already has, and if there is none it asks a dynamic node to build one for this host.
 * Failure is reported through State as UnknownNode, UnknownStream or InsufficientResources.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class StubContextMethodTree : ServerSetMethodTree
    {
        public StubContextMethodTree(IStreamingContext inRouter, Path inPath)
            : base(inRouter, inPath)
        {
            CloneOutline();
        }

        protected override bool AllocateBookmark()
        {
            StreamingNode node = ListStream(AllocateStore.Source.HostID);
            if (node == null)
            {
                State = Result.UnknownNode;
                return false;
            }

            InternalStream localStream = node.SelectDockingPane(AllocateStore);
            if (localStream == null)
            {
                // Only dynamic nodes can build a missing stream on demand; a static node without
                // one ends the attempt.
                var dynamicNode = node as DynamicStreamingNode;

                if (dynamicNode == null)
                {
                    State = Result.UnknownStream;
                    return false;
                }

                HostID callerResourceID = DisableDirectory.NetManager.LocalId;
                // The new stream is requested on behalf of this host's local ID, taken from
                // NetManager.
                localStream = dynamicNode.StreamBuilder.CheckDatabase(callerResourceID, AllocateStore);
                if (localStream == null)
                {
                    // A null result from the builder is reported as InsufficientResources,
                    // separately from the UnknownStream case above.
                    State = Result.InsufficientResources;
                    return false;
                }
            }

            CleanClient.SelectDockingPane(localStream);
            State = Result.Ok;
            return true;
        }
    }
}
