/*
 * Abstract memory context whose block size, block offset, controller and daisy-chain element come
 * from subclasses, while Trace and TextEncoding throw NotSupportedException on every get.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using System;
using System.IO.Ports;
using System.Text;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class NetworkDictionaryMemoryResolver : IMemoryContext
    {
        protected NetworkDictionaryMemoryResolver()
        { }

        #region Implementation of IMemoryContext
        public abstract uint BlockSize { get; }
        public abstract uint BlockOffset { get; }
        public abstract MemoryController MemoryController { get; }

        /// <summary>
        /// Code holding this type as an IMemoryContext must not read Trace or TextEncoding, because
        /// any get throws rather than returning null.
        /// </summary>
        public SeverityTraceSource Trace
        {
            get { throw new NotSupportedException(); }
        }

        public Encoding TextEncoding
        {
            get { throw new NotSupportedException(); }
        }

        public abstract IDaisyChainable DaisyChainElement { get; }

        #endregion Implementation of IMemoryContext
    }
}
