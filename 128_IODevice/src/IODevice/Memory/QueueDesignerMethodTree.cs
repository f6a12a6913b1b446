/*
 * Base block of memory whose base constructor gets null and 0; subclasses supply MaxWords, and
 * every memory-change notification returns 1.
 */
namespace PRIRORA.IODevice.Memory
{
    using System;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;

    internal abstract class QueueDesignerMethodTree : BlockOfMemory
    {
        public abstract override ushort MaxWords { get; }

        protected QueueDesignerMethodTree()
            : base(null, 0)
        {
        }

        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            return 1;
        }
    }
}
