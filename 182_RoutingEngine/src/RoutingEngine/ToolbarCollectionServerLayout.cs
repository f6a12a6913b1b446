namespace PRIRORA.RoutingEngine
{
    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Route;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// A wrapper for the node manager's handling
    /// of resolving packets.
    /// </summary>
    internal sealed class ToolbarCollectionServerLayout
    {
        /// <summary>
        /// The instance that does the work.
        /// </summary>
        private readonly DeploymentEditorServerLayout nodeManager;

        /// <summary>
        /// A callback that has the source and destination reversed.
        /// </summary>
        /// <param name="stream">
        /// The reversed stream.
        /// </param>
        /// <returns>
        /// TRUE if the reversed stream succeeded.
        /// </returns>
        public delegate Result AssistantOptionsServerLayout(DiskSetServerLayout stream);

        /// <summary>
        /// The create time callback for the node manager.
        /// </summary>
        private readonly AssistantOptionsServerLayout createCallback;

        /// <summary>
        /// The instance that does the work.
        /// </summary>
        private readonly ResourceManagerServerLayout resourceManager;

        /// <summary>
        /// Private so instances come only from the shared resolver's LoadPage, which supplies the
        /// imported resource manager.
        /// </summary>
        private ToolbarCollectionServerLayout(
            DeploymentEditorServerLayout nodeManager,
            AssistantOptionsServerLayout createCallback,
            ResourceManagerServerLayout resourceManager)
        {
            this.nodeManager = nodeManager;
            this.createCallback = createCallback;
            this.resourceManager = resourceManager;
        }

        /// <summary>
        /// A factory to create the node manager wrapper.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        public class ToolbarResolverServerLayout
        {
            private readonly ResourceManagerServerLayout resourceManager;

            /// <summary>
            /// MEF calls this constructor and fills the resource manager import; the shared policy
            /// means one resolver for the container.
            /// </summary>
            [ImportingConstructor]
            private ToolbarResolverServerLayout(
                [Import] ResourceManagerServerLayout resourceManager)
            {
                this.resourceManager = resourceManager;
            }

            public ToolbarCollectionServerLayout LoadPage(DeploymentEditorServerLayout nodeManager, AssistantOptionsServerLayout createCallback)
            {
                var wrapper = new ToolbarCollectionServerLayout(nodeManager, createCallback, this.resourceManager);
                return wrapper;
            }
        }

        /// <summary>
        /// Add a virtual stream to a route.
        /// </summary>
        /// <param name="nodeId">
        /// The node ID of the <see cref="InternalStream"/>.
        /// </param>
        /// <param name="definition">
        /// The parameters of the virtual stream.
        /// </param>
        /// <returns> The internal stream if it is routed; otherwise NULL.
        /// </returns>
        public InternalStream DeployIcon(HostID nodeId, ConditionSetServerLayout definition)
        {
            // Any exception from building the stream or from the callback is turned into a null
            // return, so callers see one failure signal.
            try
            {
                var stream = new InternalStream(nodeId, this.nodeManager.SortReference, definition.Signal, definition.Source, definition.Destination);

                // The stream is returned only when the callback reports Result.Ok; any other
                // result gives null.
                return this.createCallback(stream) == Result.Ok ? stream : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Configure a routing device for external routing.
        /// </summary>
        /// <param name="nodeId">The node ID to use for the external stream.</param>
        /// <param name="definition">The streaming parameters.</param>
        /// <param name="connection">The bottom-most connection in the path.</param>
        /// <param name="port">
        /// The touch port in host byte order to use for streaming if the external
        /// stream requires one. Otherwise set this to 0.
        /// </param>
        /// <returns>
        /// The external stream if it is routed correctly; otherwise NULL.
        /// </returns>
        public SelectionTokenServerLayout PrintStub(
            HostID nodeId, 
            ConditionSetServerLayout definition, 
            Connection connection, 
            short port)
        {
            // The protocol depends on the connection, so it is looked up for each call rather than
            // stored.
            var protocol = this.resourceManager.SearchPartition(connection);
            // The external stream leaves from the connection's FromTerminal; port 0 is passed when
            // no port is needed.
            var endpoint = new DialogSerializerServerLayout(connection.FromTerminal, port, protocol, definition.Source);
            var stream = new SelectionTokenServerLayout(nodeId, definition.Signal, endpoint, definition.Destination);

            // As with the other builders, any callback result other than Ok discards the new
            // stream.
            return this.createCallback(stream) != Result.Ok ? null : stream;
        }

        /// <summary>
        /// This method can be used for either internal or external routes.
        /// </summary>
        /// <param name="nodeId">The node ID to use for this route.</param>
        /// <param name="definition">The definition of the route to create.</param>
        /// <param name="connection">
        /// The first connection in the chain of connections to be routed.
        /// </param>
        /// <returns>
        /// The external stream if it is routed correctly; otherwise NULL.
        /// </returns>
        public SelectionTokenServerLayout DisconnectAspect(HostID nodeId, ConditionSetServerLayout definition, Connection connection)
        {
            // TRICKY: In the case where the source and destination pre-exist this method will succeed without
            // calling the delegate. To avoid this we fake out the delegate to distinguish the case.
            var resolver = new TreeNodeHelperServerLayout(this.nodeManager, definition.Signal, connection);

            // If the resolver cannot set up the source, no external stream is built.
            if (!this.resourceManager.DeployIcon(resolver, definition.Source))
            {
                return null;
            }

            // The port found by the resolver is passed on so the external stream uses the same
            // endpoint.
            return this.PrintStub(nodeId, definition, connection, resolver.UncheckMethod);
        }

        /// <summary>
        /// Create a reverse stream.
        /// </summary>
        /// <param name="nodeId">
        /// The node ID to use for the reverse stream.
        /// </param>
        /// <param name="definition">
        /// The parameters to define the stream.
        /// </param>
        /// <param name="connection">
        /// The terminal used for the bottom of the host's path.
        /// </param>
        /// <param name="port">
        /// The touch port in host byte order to use for streaming if the reverse
        /// stream requires one. Otherwise set this to 0.
        /// </param>
        /// <returns>
        /// The reverse stream or NULL.
        /// </returns>
        public SymbolScopeServerLayout QuoteReference(HostID nodeId, ConditionSetServerLayout definition, Connection connection, short port)
        {
            var protocol = this.resourceManager.SearchPartition(connection);
            // A reverse stream uses ToTerminal and the destination, mirroring the FromTerminal and
            // source used for the forward stream.
            var endpoint = new DialogSerializerServerLayout(connection.ToTerminal, port, protocol, definition.Destination);
            var stream = new SymbolScopeServerLayout(nodeId, definition.Signal, endpoint, definition.Source);

            return this.createCallback(stream) != Result.Ok ? null : stream;
        }
    }
}
