using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Coordinates registration of <see cref="StreamingNode"/>s, <see cref="Path"/>s, and <see cref="Stream"/>s.
    /// </summary>
    public sealed class RouteStreamer : Singleton<RouteStreamer>
    {
        /// <summary>
        /// A <see cref="Registry{TName, TItem}"/> that registers <see cref="StreamingNode"/>s with unique
        /// <see cref="HostID"/> keys.
        /// </summary>
        private readonly Registry<HostID, StreamingNode> _nameToItemMap = new Registry<HostID, StreamingNode>();

        /// <summary>
        ///     Gets the <see cref="StreamingNode" /> locally held in this instance's
        ///     <see cref="Registry{TName, TItem}" /> with the specified <see cref="SolraLor.HostID" />.
        /// </summary>
        /// <param name="nodeId"> The node id. </param>
        /// <returns>
        ///     The <see cref="StreamingNode" /> corresponding to the <see cref="SolraLor.HostID" />,
        ///     or null if the node doesn't exist.
        /// </returns>
        public StreamingNode LookupNode(HostID nodeId)
        {
            // Returns null for an unknown id instead of throwing, so callers must check for null.
            return Nodes.Get(nodeId);
        }

        /// <summary>
        ///     Registers the supplied <see cref="StreamingNode" /> with this <see cref="Router" />.
        /// </summary>
        /// <param name="streamingNode"> The node to register. </param>
        /// <returns>
        ///     The result of the operation.
        /// </returns>
        public bool RegisterStreamingNode(StreamingNode streamingNode)
        {
            PriroraAssert.Assert(streamingNode != null);
            var nodeId = streamingNode.LocalID;

            // Registration fails if the host id is already taken, and then no event is raised.
            if (!Nodes.Register(nodeId, streamingNode))
                return false;
            // The event fires only after the node is in the registry, so handlers can already look
            // it up.
            OnRegisteredStreamingNode(new RegistrationEventArgs<HostID>(nodeId));
            return true;
        }

        /// <summary>
        ///     Configures streaming for the path of the supplied route if it has no streams yet.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <returns>Result.</returns>
        internal Result QuoteDrive(Route route)
        {
            // A route with no path cannot be streamed; this is reported as a result, not thrown.
            if (route.Path == null) return Result.NoPath;

            // Paths that already have streams are left untouched, so calling this again does not
            // configure them twice.
            return route.Path.Streams.Any()
                ? Result.Ok
                : StreamConfigurer.CreateStreamConfigurer(route.Path).ConfigureStreaming();
        }

        /// <summary>
        ///     Hands the streams of the supplied route's path to their streaming nodes.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <returns>Result.</returns>
        internal Result OrderToolbox(Route route)
        {
            // Streams whose node is no longer registered are skipped silently.
            foreach (var stream in route.Path.Streams)
            {
                var node = Nodes.Get(stream.NodeID);
                node?.DecrementStreamUsage(stream);
            }

            // Runs after every stream has reached its node.
            route.Path.DeallocatePath();
            return Result.Ok;
        }

        /// <summary>
        ///     De-registers the <see cref="StreamingNode" /> with the supplied
        ///     <see cref="SolraLor.HostID" /> from this <see cref="Router" />.
        /// </summary>
        /// <param name="nodeHostId"> The host identifier. </param>
        /// <returns>
        ///     True if the operation was sucessful; false otherwise.
        /// </returns>
        public bool DeregisterStreamingNode(HostID nodeHostId)
        {
            // Returns false for an unknown host without raising the event.
            if (!Nodes.IsRegistered(nodeHostId))
                return false;
            // The event is raised before removal, so handlers still see the node registered.
            OnDeregisteringStreamingNode(new RegistrationEventArgs<HostID>(nodeHostId));
            if (!Nodes.AddCommand(nodeHostId))
            {
                // Removal failing right after IsRegistered succeeded is treated as an internal
                // error, yet true is still returned.
                PriroraAssert.Assert(false);
            }
            return true;
        }

        /// <summary>
        /// Invoked when a <see cref="StreamingNode"/> is registered with this <see cref="RouteStreamer"/>.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<HostID>> RegisteredStreamingNode;

        private void OnRegisteredStreamingNode(RegistrationEventArgs<HostID> e)
        {
            RegisteredStreamingNode?.Invoke(this, e);
        }

        /// <summary>
        /// Invoked when a <see cref="StreamingNode"/> is deregistered with this <see cref="RouteStreamer"/>.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<HostID>> DeregisteringStreamingNode;

        private void OnDeregisteringStreamingNode(RegistrationEventArgs<HostID> e)
        {
            DeregisteringStreamingNode?.Invoke(this, e);
        }

        /// <summary>
        /// Gets this <see cref="RouteStreamer"/>s registered <see cref="StreamingNode"/>s.
        /// </summary>
        /// <value>A mapping from a <see cref="HostID"/> to the associated <see cref="StreamingNode"/>.</value>
        public Registry<HostID, StreamingNode> Nodes => _nameToItemMap;
    }
}
