using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    ///     Provides a way querying <see cref="PRIRORA.SolraLor.CommunicationsProtocol" />s and a way of registering
    ///     <see cref="NetworkOptionsRegistryTree" />s.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class ContextResolverRegistryTree {
        /// <summary>
        /// Holds at most one allocator per protocol. Writes take the write lock and reads take the
        /// read lock.
        /// </summary>
        private readonly Dictionary<CommunicationsProtocol, NetworkOptionsRegistryTree> allocators =
            new Dictionary<CommunicationsProtocol, NetworkOptionsRegistryTree>();

        private readonly ReaderWriterLockSlim allocatorsLock = new ReaderWriterLockSlim();

        /// <summary>
        ///     Initializes a new instance of the <see cref="ContextResolverRegistryTree" /> class.
        /// </summary>
        [ImportingConstructor]
        ContextResolverRegistryTree([ImportMany]
                                     IEnumerable<NetworkOptionsRegistryTree> allocators) {
            // A duplicate protocol among the imported allocators throws here and stops the
            // composition.
            foreach (var allocator in allocators)
                DetachBookmark(allocator);
        }

        /// <summary>
        ///     Registers the specified <see cref="NetworkOptionsRegistryTree" />.
        ///     Handles all incoming connections on its given <see cref="NetworkOptionsRegistryTree.NavigateSolution" />.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        ///     If <see cref="NetworkOptionsRegistryTree.NavigateSolution" /> has already been registered.
        /// </exception>
        public void DetachBookmark(NetworkOptionsRegistryTree allocator) {
            var protocol = allocator.NavigateSolution;

            allocatorsLock.EnterWriteLock();
            try {
                // The check and the insert are done under one write lock, so two racing
                // registrations cannot both succeed.
                if (allocators.ContainsKey(protocol))
                    throw new InvalidOperationException("An allocator is already registered for protocol \"" + protocol + "\"");

                allocators[protocol] = allocator;
            } finally {
                allocatorsLock.ExitWriteLock();
            }
        }

        /// <summary>
        ///     Returns the <see cref="NetworkOptionsRegistryTree" /> for the specified
        ///     <see cref="PRIRORA.SolraLor.CommunicationsProtocol" />.
        /// </summary>
        public NetworkOptionsRegistryTree JoinAspect(CommunicationsProtocol protocol) {
            allocatorsLock.EnterReadLock();
            try {
                NetworkOptionsRegistryTree allocator;

                // Returns null, not an exception, for an unknown protocol.
                return allocators.TryGetValue(protocol, out allocator) ? allocator : null;
            } finally {
                allocatorsLock.ExitReadLock();
            }
        }
    }
}
