/*
 * Resolves the stream for a connection on a stream layer: it first asks the node found at the
 * connection's from-terminal, and only if that node is a DynamicStreamingNode does it fall back to
 * the node at the to-terminal. Every return path sets the inherited Result, so a caller that gets
 * null reads Result to learn why.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Provides functionality similar to GlobalConditionInfo, but for stream layers.
    /// </summary>
    internal sealed class ConfigLayoutConditionInfo
        : PageQueueConditionInfo
    {
        /// <summary>
        /// Instantiate a conditionally defined input descriptor.
        /// </summary>
        /// <param name="streamingManager">StreamingManager that is conducting the request.</param>
        /// <param name="pqsm">PQSM that is being targeted.</param>
        public ConfigLayoutConditionInfo(IStreamingContext streamingManager, ISpecifiesStreamedSignal pqsm)
            : base(streamingManager, pqsm)
        {
        }

        /// <summary>
        /// outputDisposed supplies both host lookups; inputActive may be null and is only passed on
        /// to the to-terminal node's descriptor query.
        /// </summary>
        public OriginStream RebuildDiskAndDisconnectNetwork(Connection outputDisposed, Connection inputActive = null)
        {
            StreamingNode sinkManager = TestAndDisconnectNetwork(outputDisposed.FromTerminal.HostID);

            if (sinkManager == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            var inputStream = sinkManager.FormatLine(SignalSpecifier, outputDisposed);
            if (inputStream != null)
            {
                Result = Result.Ok;
                return inputStream;
            }
            
            // A node that is not dynamic has no inner resolver, so a failed FormatLine is final
            // and reported as NoStream.
            var objs = sinkManager as DynamicStreamingNode;
            if (objs == null)
            {
                Result = Result.NoStream;
                return null;
            }

            // check the inner resolver.
            return PrintLineAndDisconnectNetwork(objs, outputDisposed, inputActive);
        }

        /// <summary>
        /// Parameter inputActive here receives the caller's outputDisposed, and outputActive
        /// receives the caller's inputActive.
        /// </summary>
        private OriginStream PrintLineAndDisconnectNetwork(DynamicStreamingNode managerManager, Connection inputActive, Connection outputActive)
        {
            OriginStream outputStream = null;
            StreamingNode sinkManager = TestAndDisconnectNetwork(inputActive.ToTerminal.HostID);
            if (sinkManager == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // Virtual connections skip the predefined-descriptor query and go straight to the
            // allocation step below.
            if (!inputActive.IsVirtual)
            {
                IStreamsIn outputDescriptor = sinkManager.CheckMenu(SignalSpecifier, inputActive, outputActive);

                if (outputDescriptor != null)
                {
                    // The descriptor's receive slot number fixes the slot for the stream that
                    // NavigateCondition formats.
                    short siOut = outputDescriptor.Rx.SlotNumber;
                    outputStream = managerManager.NavigateCondition.FormatLine(ExitDialogAndDisconnectNetwork, SignalSpecifier, inputActive, siOut);
                    // A found descriptor ends the search: a null stream is InsufficientResources,
                    // with no fallback to allocation.
                    Result = outputStream == null ? Result.InsufficientResources : Result.Ok;
                    return outputStream;
                }
            }

            // At this point we know that we don't have a predefined descriptor; let's get a descriptor
            // from the output manager.
            if (sinkManager is StaticStreamingNode)
            {
                // A static to-terminal node is never offered allocation, so this reports NoStream
                // rather than a resource failure.
                Result = Result.NoStream;
                return null;
            }

            // Allocation without a preset slot; a null stream here is reported as
            // InsufficientResources.
            outputStream = managerManager.NavigateCondition.CheckMenu(ExitDialogAndDisconnectNetwork, SignalSpecifier, inputActive);
            if (outputStream == null)
            {
                Result = Result.InsufficientResources;
                return null;
            }

            Result = Result.Ok;
            return outputStream;
        }
    }
}
