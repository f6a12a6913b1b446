/*
 * Creates a terminal stream for a connection at the node of its destination host, recording the
 * outcome in Result. The node is asked first; if it yields nothing, a dynamic node falls back to
 * its FreeMenu with the local host id, while a static node reports NoStream. The transmit slot
 * comes from the stack service's IncreaseAction.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Routines that generate streaming lines in response to the creation of network connections.
    /// </summary>
    internal class ViewTokenActivityService : SolutionTreeActivityService
    {
        #region Private Member Variables
        private TreeNodeStackActivityService treeNodeStackService;
        #endregion

        // ReSharper disable once SuggestBaseTypeForParameter
        public ViewTokenActivityService(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier, TreeNodeStackActivityService stackService) : base(streamingContext, signalSpecifier)
        {
            treeNodeStackService = stackService;
        }

        public TerminalStream AddMenuItemAndClonePane(Connection connection)
        {
            var signalSink = ViewConnectionAndClonePane(connection.ToTerminal.HostID);
            // An unregistered destination host stops here with UnknownNode before any slot is
            // read.
            if (signalSink == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The hard cast throws InvalidCastException if IncreaseAction is not an IStreamsOut,
            // and a null IncreaseAction leads to a NullReferenceException on Tx.
            var sinkTx = ((IStreamsOut)treeNodeStackService.IncreaseAction).Tx.SlotNumber;
            var stream = signalSink.DeployDockingPane(SignalSpecifier, connection, sinkTx);
            if (stream != null)
            {
                Result = Result.Ok;
                return stream;
            }
            // Static nodes get no fallback; node types that are neither static nor dynamic leave
            // stream null and end as InsufficientResources.
            switch (signalSink)
            {
                case StaticStreamingNode _:
                    Result = Result.NoStream;
                    return null;

                case DynamicStreamingNode dynamicNode:
                    stream = dynamicNode.FreeMenu.QuoteOptions(GenerateContextAndClonePane, SignalSpecifier, connection, sinkTx);
                    break;
                default:
                    break;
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

        /// <summary>
        /// Drops the stack service reference before base disposal clears the context and signal
        /// specifier.
        /// </summary>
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
