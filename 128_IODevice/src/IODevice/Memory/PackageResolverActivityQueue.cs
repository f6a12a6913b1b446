/*
 * Subclasses supply MaxWords; the constructor passes null and 0 to BlockOfMemory, and
 * HandleMemoryChanged returns 1 for any window and address.
 */
using System;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class PackageResolverActivityQueue : BlockOfMemory
    {
        public abstract override ushort MaxWords { get; }

        protected PackageResolverActivityQueue() : base(null, 0u)
        {
        }

        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress) => 1;
    }
}
