using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using System;
using System.Text;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// A memory context for method editors.
    /// </summary>
    internal abstract class MethodEditorActivityService: IMemoryContext
    {
        /// <summary>
        /// <see cref="IMemoryContext.BlockSize"/>
        /// </summary>
        public abstract uint BlockSize { get; }
        /// <summary>
        /// <see cref="IMemoryContext.DaisyChainElement" />
        /// </summary>
        /// <value>The device context.</value>
        public abstract IDaisyChainable DaisyChainElement { get; }
        /// <summary>
        /// <see cref="IMemoryContext.MemoryController" />
        /// </summary>
        public abstract MemoryController MemoryController { get; }
        /// <summary>
        /// <see cref="IMemoryContext.BlockOffset" />
        /// </summary>
        public abstract uint BlockOffset { get; }
        /// <summary>
        /// <see cref="IMemoryContext.Trace" />
        /// </summary>
        public SeverityTraceSource Trace
        {
            get
            {
                // Trace is not supported here, so any caller that reads it gets
                // NotSupportedException; callers of this base must not log through the memory
                // context.
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// <see cref="IMemoryContext.TextEncoding" />
        /// </summary>
        public Encoding TextEncoding
        {
            get
            {
                // TextEncoding also throws NotSupportedException, so string conversions that rely
                // on the context's encoding cannot run against this base; subclasses supply only
                // the block, chain element and controller members.
                throw new NotSupportedException();
            }
        }
    }
}
