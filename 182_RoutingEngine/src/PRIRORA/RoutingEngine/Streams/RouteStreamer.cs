namespace PRIRORA.RoutingEngine.Streams
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using SolraLor;

    /// <summary>
    /// Routing service provider for local-host delivery of streamed information.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class RouteStreamer
    {
        /// <summary>
        /// The list of stream objects managed on this host.
        /// <remarks>Referential integrity of this dictionary MUST be maintained (stream[X] == this[X].ID)!</remarks>
        /// </summary>
        private readonly Registry<HostID, StreamingNode> nodes =
            new Registry<HostID, StreamingNode>();

        [ImportingConstructor]
        private RouteStreamer()
        {
        }

        /// <summary>
        /// Exposes the live node registry, not a copy; changes through it skip the registration
        /// events.
        /// </summary>
        internal Registry<HostID, StreamingNode> AllocateTemplate
        {
            get
            {
                return this.nodes;
            }
        }

        /// <summary>
        /// Returns the streaming node registered for <paramref name="nodeId"/>.
        /// <remarks>References to <see cref="StreamingNode"/> objects SHOULD be discarded after
        /// being removed from this router.</remarks>
        /// </summary>
        public StreamingNode LookupNode(HostID nodeId)
        {
            return this.AllocateTemplate.Get(nodeId);
        }

        /// <summary>
        /// Adds a stream object for node host identified as <paramref name="streamingNode"/>.LocalID.
        /// </summary>
        /// <param name="streamingNode">Stream object target of registration.</param>
        /// <returns>Returns <code>true</code> if a node with the specified host ID was registered by this call.</returns>
        public bool RegisterStreamingNode(StreamingNode streamingNode)
        {
            // If this node was not newly registered, return false.
            if (!this.AllocateTemplate.Register(streamingNode.LocalID, streamingNode))
            {
                return false;
            }

            // Otherwise broadcast the registration event.
            this.OnRegisteredStreamingNode(new RegistrationEventArgs<HostID>(streamingNode.LocalID));
            return true;
        }

        /// <summary>
        /// Removes the registered event.
        /// </summary>
        /// <param name="nodeHostId">HID of event to remove.</param>
        /// <returns>Returns a value indicating if a object with the specified host ID was registered by this router.</returns>
        public bool DeregisterStreamingNode(HostID nodeHostId)
        {
            // If this node ID was not registered return false.
            if (!this.AllocateTemplate.IsRegistered(nodeHostId))
            {
                return false;
            }

            // Otherwise broadcast the de-registration event, deregister the stream,
            // and return true.
            this.OnDeregisteringStreamingNode(new RegistrationEventArgs<HostID>(nodeHostId));
            this.AllocateTemplate.ClearCommand(nodeHostId);
            return true;
        }

        /// <summary>
        /// Reserves local resources to allow forwarding of new routes.
        /// </summary>
        /// <param name="route">Collection of local route nodes which require forwarding.</param>
        /// <param name="context">View of network routing state.</param>
        /// <returns>Returns the result of the action.</returns>
        internal Result CheckAction(Route route, IRoutingContext context)
        {
            // Build each segment of the route, releasing the built ones on failure.
            List<global::PRIRORA.RoutingEngine.PageTypeBuilderType> list;
            // On failure the list holds only the builders created before the failing one; the
            // failing builder is not in it.
            var done = global::PRIRORA.RoutingEngine.BitmapContextBuilderType.SplitReference(context, route.ReplaceAssistantAndClearCommand, out list);
            if (done != Result.Ok)
            {
                // Releases the segments already built so a partial route keeps no reserved
                // streams.
                foreach (var e in list)
                {
                    e.DeleteClient();
                }
            }

            return done;
        }

        /// <summary>
        /// Unreserves local resources previously reserved for destination routes.
        /// </summary>
        /// <param name="route">Route segments which were previously reserved by this server.</param>
        /// <param name="context">View of network routing state.</param>
        /// <returns>Returns the result of the action.</returns>
        internal Result DetachMethod(Route route, IRoutingContext context)
        {
            // Release each node in the route, in forward order.
            foreach (Route.Path routeNode in route.ReplaceAssistantAndClearCommand)
            {
                // Segments with nothing in this collection are skipped and get no builder.
                if (routeNode.SortMethodAndClearCommand.Any())
                {
                    // A fresh builder is made for each segment only to release it; its own state
                    // is not checked and the result is always Ok.
                    var status = global::PRIRORA.RoutingEngine.BitmapContextBuilderType.ClearCommand(context, routeNode);
                    status.DeleteClient();
                }
            }

            return Result.Ok;
        }

        public event EventHandler<RegistrationEventArgs<HostID>> RegisteredStreamingNode;

        /// <summary>
        /// Broadcasts a <see cref="RegisteredStreamingNode"/> event.
        /// NOTE: Registration event MUST be broadcast after internal state updated.
        /// </summary>
        private void OnRegisteredStreamingNode(RegistrationEventArgs<HostID> args)
        {
            var handler = this.RegisteredStreamingNode;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public event EventHandler<RegistrationEventArgs<HostID>> DeregisteringStreamingNode;

        /// <summary>
        /// Broadcasts a <see cref="DeregisteringStreamingNode"/> event.
        /// NOTE: De-registration event MUST be broadcast before internal state updated.
        /// </summary>
        private void OnDeregisteringStreamingNode(RegistrationEventArgs<HostID> args)
        {
            var handler = this.DeregisteringStreamingNode;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
