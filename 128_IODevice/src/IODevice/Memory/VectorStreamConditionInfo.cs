/*
 * Implements IMemoryContext with block size, block offset, memory controller and daisy-chain
 * element all supplied by subclasses.
 */
using System.Text;

using PRIRORA.Severity;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
    abstract class VectorStreamConditionInfo : IMemoryContext
    {
        public abstract uint BlockSize { get; }
        public abstract uint BlockOffset { get; }

        /// <summary>
        /// Any read of Trace throws NotSupportedException, so code using this context cannot rely
        /// on tracing.
        /// </summary>
        public SeverityTraceSource Trace
        {
            get { throw new System.NotSupportedException(); }
        }

        public abstract MemoryController MemoryController { get; }

        public abstract IDaisyChainable DaisyChainElement { get; }

        /// <summary>
        /// Reading TextEncoding also throws, so string conversion cannot get an encoding from this
        /// context.
        /// </summary>
        public Encoding TextEncoding
        {
            get { throw new System.NotSupportedException(); }
        }
    }
}
