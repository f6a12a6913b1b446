/*
 * IMemoryContext base whose subclasses supply block size, offset, controller and daisy-chain
 * element.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;


namespace PRIRORA.IODevice.Memory
{
    internal abstract class StubDesignerGroupAttribute : IMemoryContext
    {
        // <==============    INHERITED IMemoryContext   ==============>
        public PRIRORA.Severity.SeverityTraceSource Trace => throw new NotSupportedException();
        public Encoding TextEncoding => throw new NotSupportedException();
        public abstract uint BlockSize { get; }
        public abstract uint BlockOffset { get; }
        public abstract MemoryController MemoryController { get; }
        public abstract IDaisyChainable DaisyChainElement { get; }
    }
}
