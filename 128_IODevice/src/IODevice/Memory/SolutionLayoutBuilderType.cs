/*
 * Abstract BlockOfMemory base that passes null and 0 to the base constructor and leaves MaxWords
 * to subclasses. HandleMemoryChanged returns 1 for any window and address.
 */
using System;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
  internal abstract class SolutionLayoutBuilderType : BlockOfMemory
  {
    public abstract override ushort MaxWords { get; }

    protected SolutionLayoutBuilderType()
      : base(null, 0)
    {
    }

    public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
    {
      return 1;
    }
  }
}
