/*
 * Partial IMemoryContext base: subclasses supply block size, block offset, memory controller and
 * daisy-chain element, while Trace and TextEncoding are not supported.
 */
namespace PRIRORA.IODevice.Memory
{
    using System;
    using System.Text;

    using PRIRORA.IODevice.Memory;
    using PRIRORA.Severity;
    using PRIRORA.Utils;

    internal abstract class CommandResolverMethodTree : IMemoryContext
    {
        /// <summary>
        /// Every read of Trace or TextEncoding throws NotSupportedException, so code holding this
        /// context must not read either one.
        /// </summary>
        public SeverityTraceSource Trace { get => throw new NotSupportedException(); }

        public abstract uint BlockSize { get; }

        public Encoding TextEncoding { get => throw new NotSupportedException(); }

        public abstract uint BlockOffset { get; }

        public abstract MemoryController MemoryController { get ; }

        public abstract PRIRORA.IODevice.IDaisyChainable DaisyChainElement { get; }
    }
}
