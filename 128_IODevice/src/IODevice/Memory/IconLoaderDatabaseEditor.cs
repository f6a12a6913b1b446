/*
 * Abstract memory context: subclasses supply the block size, offset, controller and chain element,
 * while reading Trace or TextEncoding always throws NotSupportedException, so callers here cannot
 * log or encode text.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using System;
using System.Text;

namespace PRIRORA.IODevice.Memory {
  internal abstract class IconLoaderDatabaseEditor : IMemoryContext {
    public abstract uint BlockSize { get; }
    public abstract uint BlockOffset { get; }
    public abstract MemoryController MemoryController { get; }
    public abstract IDaisyChainable DaisyChainElement { get; }
    protected IconLoaderDatabaseEditor() { }
    public SeverityTraceSource Trace { get { throw new NotSupportedException(); } }
    public Encoding TextEncoding { get { throw new NotSupportedException(); } }
  }
}
