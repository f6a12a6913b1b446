/*
 * Abstract IMemoryContext base that leaves block size, block offset, controller and chain element
 * to subclasses. Its Trace and TextEncoding getters throw NotSupportedException, so callers must
 * not read them through this type.
 */
using System;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
  internal abstract class DiskDictionaryBuilderType : IMemoryContext
  {
    public abstract uint BlockSize { get; }
    public abstract uint BlockOffset { get; }
    public abstract MemoryController MemoryController { get; }
    public abstract IDaisyChainable DaisyChainElement { get; }

    protected DiskDictionaryBuilderType()
    {
    }

    public SeverityTraceSource Trace
    {
      get { throw new NotSupportedException(); }
    }

    public Encoding TextEncoding
    {
      get { throw new NotSupportedException(); }
    }
  }
}
