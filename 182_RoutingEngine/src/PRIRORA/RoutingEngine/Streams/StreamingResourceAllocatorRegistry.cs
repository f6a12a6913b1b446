/*
 * Keeps at most one streaming resource allocator for each communications protocol. The map is
 * filled at composition from the exported allocators and can be extended later through Register.
 * Writes take the exclusive lock and lookups take the shared lock, so concurrent lookups do not
 * block one another. A lookup for a protocol with no allocator returns null instead of throwing,
 * and callers treat that as a failed allocation.
 */
namespace PRIRORA.RoutingEngine.Streams
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    using PRIRORA.SolraLor;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class StreamingResourceAllocatorRegistry
    {
        /// <summary>
        /// The key is the allocator's own Protocol value, so the registered allocator always
        /// matches its key.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Not our problem.")]
        private readonly Dictionary<CommunicationsProtocol, IAllocatesStreamingResources> allocatorsByProtocol
                = new Dictionary<CommunicationsProtocol, IAllocatesStreamingResources>();

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Not our problem.")]
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Two exported allocators with the same protocol make Register throw, and that exception
        /// fails composition of the shared instance.
        /// </summary>
        [ImportingConstructor]
        private StreamingResourceAllocatorRegistry([ImportMany] IEnumerable<IAllocatesStreamingResources> allocators)
        {
            foreach (IAllocatesStreamingResources allocator in allocators)
            {
                this.Register(allocator);
            }
        }

        public void Register(IAllocatesStreamingResources allocator)
        {
            // The protocol is read before the write lock is taken, so the call into the allocator
            // happens outside the lock.
            CommunicationsProtocol protocol = allocator.Protocol;
            this.rwLock.EnterWriteLock();
            try
            {
                // A duplicate registration throws and leaves the first allocator in place. It is
                // never replaced: a second allocator for the same protocol throws here.
                if (this.allocatorsByProtocol.ContainsKey(protocol))
                {
                    throw new InvalidOperationException("An allocator is already registered for protocol \"" + protocol + "\"");
                }

                this.allocatorsByProtocol[protocol] = allocator;
            }
            finally
            {
                // The lock is released in finally, so the duplicate-protocol exception cannot
                // leave the write lock held and block later readers.
                this.rwLock.ExitWriteLock();
            }
        }

        public IAllocatesStreamingResources GetResourceAllocator(CommunicationsProtocol protocol)
        {
            this.rwLock.EnterReadLock();
            try
            {
                IAllocatesStreamingResources allocator;
                return this.allocatorsByProtocol.TryGetValue(protocol, out allocator)
                           ? allocator
                           : null;
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }
    }
}
