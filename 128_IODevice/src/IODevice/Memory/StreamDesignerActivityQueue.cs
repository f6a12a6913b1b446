/*
 * Memory context whose block size, block offset, controller and daisy-chain element are left
 * abstract for subclasses to supply.
 */
using System;
using System.Text;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class StreamDesignerActivityQueue : IMemoryContext
    {
        /// <summary>
        /// Reading Trace or TextEncoding always throws NotSupportedException, so callers must not
        /// rely on either through this type.
        /// </summary>
        public PRIRORA.Severity.SeverityTraceSource Trace => throw new NotSupportedException();

        public Encoding TextEncoding => throw new NotSupportedException();

        public abstract uint BlockSize { get; }
        public abstract uint BlockOffset { get; }

        public abstract MemoryController MemoryController { get; }

        public abstract PRIRORA.IODevice.IDaisyChainable DaisyChainElement { get; }

        protected StreamDesignerActivityQueue()
        {
        }
    }
}
