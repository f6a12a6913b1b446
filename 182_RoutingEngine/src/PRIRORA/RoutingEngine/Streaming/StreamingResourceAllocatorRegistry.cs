/*
 * Holds exactly one streaming resource allocator for each communications protocol, in a single
 * shared MEF part. The importing constructor registers every exported allocator. Register and
 * GetResourceAllocator share a reader-writer lock, so lookups can run together while a
 * registration blocks them.
 */
namespace PRIRORA.RoutingEngine.Streaming
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Threading;
    using SolraLor;
    using PRIRORA.SolraLor.Connections;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class StreamingResourceAllocatorRegistry
    {
        private readonly Dictionary<CommunicationsProtocol, IAllocatesStreamingResources> allocators =
            new Dictionary<CommunicationsProtocol, IAllocatesStreamingResources>();

        private readonly ReaderWriterLockSlim allocatorsLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Each imported allocator goes through Register, so two exports for the same protocol make
        /// construction throw.
        /// </summary>
        [ImportingConstructor]
        private StreamingResourceAllocatorRegistry([ImportMany] IEnumerable<IAllocatesStreamingResources> allocators)
        {
            foreach (var allocator in allocators)
            {
                this.Register(allocator);
            }
        }

        /// <summary>
        /// The key is read from the allocator's Protocol before the lock is taken. A second
        /// allocator for a protocol already registered throws InvalidOperationException instead of
        /// replacing the first.
        /// </summary>
        public void Register(IAllocatesStreamingResources allocator)
        {
            var protocol = allocator.Protocol;

            this.allocatorsLock.EnterWriteLock();
            try
            {
                if (this.allocators.ContainsKey(protocol))
                {
                    throw new InvalidOperationException("An allocator is already registered for protocol \"" + protocol + "\"");
                }

                this.allocators[protocol] = allocator;
            }
            finally
            {
                this.allocatorsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns null rather than throwing when no allocator is registered for the protocol.
        /// </summary>
        public IAllocatesStreamingResources GetResourceAllocator(CommunicationsProtocol protocol)
        {
            this.allocatorsLock.EnterReadLock();
            try
            {
                IAllocatesStreamingResources allocator;

                return this.allocators.TryGetValue(protocol, out allocator) ? allocator : null;
            }
            finally
            {
                this.allocatorsLock.ExitReadLock();
            }
        }
    }
}
