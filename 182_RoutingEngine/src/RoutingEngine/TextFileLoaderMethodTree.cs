/*
 * Finds a stream for a connection and records why in the inherited Result on every return path. It
 * first asks the source terminal's node for a dedicated stream. If that fails and the source node
 * is a DynamicStreamingNode, its StreamBuilder builds a shared stream, based on what the
 * destination node reports.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class TextFileLoaderMethodTree : BitmapEventArgsMethodTree
    {
        public TextFileLoaderMethodTree(IStreamingContext outputCollection, ISpecifiesStreamedSignal childWrapper) : base(outputCollection, childWrapper)
        {
        }

        /// <summary>
        /// Returns null when no stream is obtained. childWrapper is passed on as previousLine and
        /// may be null.
        /// </summary>
        public OriginStream ListActivatorAndPublishLine(Connection outputCollection, Connection childWrapper = null)
        {

            var treeNode = AddConditionAndPublishLine(outputCollection.FromTerminal.HostID);

            if (treeNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // First, we try to get a dedicated stream
            var newStream = treeNode.AllocateBookmark(SignalSpecifier, outputCollection);
            if (newStream != null)
            {
                Result = Result.Ok;
                return newStream;
            }

            // Otherwise, try to share a virtual stream
            if (!(treeNode is DynamicStreamingNode dynamicStreamingNode))
            {
                Result = Result.NoStream;
                return null;
            }

            // Only dynamic source nodes reach this point; other node types end with NoStream
            // above.
            return EnableTreeNodeAndPublishLine(dynamicStreamingNode, outputCollection, childWrapper);
        }

        /// <summary>
        /// Here outputCollection is the dynamic source node, childWrapper is the connection, and
        /// previousLine is the optional earlier connection.
        /// </summary>
        private OriginStream EnableTreeNodeAndPublishLine(DynamicStreamingNode outputCollection, Connection childWrapper, Connection previousLine)
        {
            OriginStream newStream = null;

            // The destination node is looked up by the connection's ToTerminal, not its
            // FromTerminal.
            var treeNode = AddConditionAndPublishLine(childWrapper.ToTerminal.HostID);
            if (treeNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }                

            if (!childWrapper.IsVirtual)
            {
                // Only non-virtual connections try this path. A null result falls through to the
                // generic allocation below.
                var negate = treeNode.DisconnectBitmap(SignalSpecifier, childWrapper, previousLine);
                if (negate != null)
                {
                    // The receive slot of the returned object becomes the terminal handed to
                    // SelectDockingPane.
                    short toggleTerminal = negate.Rx.SlotNumber;

                    newStream = outputCollection.StreamBuilder.SelectDockingPane(ToggleTemplateAndPublishLine, SignalSpecifier, childWrapper,
                        toggleTerminal, negate);
                    Result = newStream == null ? Result.InsufficientResources : Result.Ok;
                    return newStream;
                }
            }


            // A static destination cannot take a generic shared allocation, so the search stops
            // with NoStream.
            if (treeNode is StaticStreamingNode)
            {
                Result = Result.NoStream;
                return null;
            }

            // This is the last attempt. A null here means the builder had no resources left.
            newStream = outputCollection.StreamBuilder.AllocateBookmark(ToggleTemplateAndPublishLine, SignalSpecifier, childWrapper);
            if (newStream == null)
            {
                Result = Result.InsufficientResources;
                return null;
            }

            Result = Result.Ok;
            return newStream;
        }
    }
}
