/*
 * Resolves the protocol for a route's connection and passes route operations to the allocator
 * registered for that protocol. DetachBookmark maps the connection's classification title to a
 * protocol through the protocol registry. JoinAspect and UnregisterEditor call it first, then look
 * up the allocator in the allocator registry and forward to its SplitStore or DisconnectDialog. An
 * unknown classification throws, while a missing allocator yields false.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// Connects a <see cref="Router"/> to a <see cref="ContextResolverRegistryTree"/> by using a <see cref="CommunicationsProtocolRegistry"/> to find the <see cref="CommunicationsProtocol"/> associated with a <see cref="DriveTableRegistryTree"/>.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ActivitySerializerRegistryTree {
        private readonly CommunicationsProtocolRegistry protocols;
        private readonly ContextResolverRegistryTree allocators;

        [ImportingConstructor]
        ActivitySerializerRegistryTree([Import] CommunicationsProtocolRegistry protocols,
                                      [Import] ContextResolverRegistryTree allocators) {
            this.protocols = protocols;
            this.allocators = allocators;
        }

        /// <exception cref="ArgumentException">If there is no registered <see cref="CommunicationsProtocol"/> for the <see cref="Connection"/>'s classification.</exception>
        public CommunicationsProtocol DetachBookmark(Connection connection) {
            // The lookup uses only the classification's Title, so classifications sharing a title
            // resolve to the same protocol; a null result becomes an ArgumentException instead of
            // being returned.
            var protocol = protocols.GetProtocol(connection.Classification.Title);
            if (protocol == null)
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.",
                                            "connection");

            return protocol;
        }

        public bool JoinAspect(DriveTableRegistryTree route, Address address) {
            var protocol = DetachBookmark(route.InsertPane);
            var allocator = allocators.JoinAspect(protocol);

            // The && short-circuit skips SplitStore when no allocator is registered for the
            // protocol, so the caller gets false rather than an exception.
            return allocator != null && allocator.SplitStore(route, address);
        }

        public bool UnregisterEditor(DriveTableRegistryTree route, TreeNodeLoaderRegistryTree loader,
                                    Connection connection) {
            var protocol = DetachBookmark(route.InsertPane);
            var allocator = allocators.JoinAspect(protocol);

            // Same rule as JoinAspect: the allocator lookup can yield null, which gives false.
            return allocator != null && allocator.DisconnectDialog(route, loader);
        }
    }
}
