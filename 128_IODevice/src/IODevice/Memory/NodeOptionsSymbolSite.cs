/*
 * Abstract IMemoryContext base whose Trace and TextEncoding getters always throw
 * NotSupportedException, leaving block size, offset, controller and daisy-chain element to
 * subclasses.
 */
using System;
using System.Text;

using PRIRORA.Severity;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
   internal abstract class NodeOptionsSymbolSite: IMemoryContext
   {
      protected NodeOptionsSymbolSite()
      {
      }

      public SeverityTraceSource Trace
      {
         // Every read throws, so callers cannot trace through this context.
         get { throw new NotSupportedException(); }
      }

      public Encoding TextEncoding
      {
         get { throw new NotSupportedException(); }
      }

      public abstract uint BlockSize { get; }

      public abstract uint BlockOffset { get; }

      public abstract MemoryController MemoryController { get; }

      public abstract IDaisyChainable DaisyChainElement { get; }
   }
}
