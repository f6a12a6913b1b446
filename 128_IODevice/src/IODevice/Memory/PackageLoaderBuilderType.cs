/*
 * Abstract IWritesMemory base whose subclasses implement the single-word WriteMemory. The array
 * and string overloads return false without calling it, so only the single-word path can report
 * success.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
  internal abstract class PackageLoaderBuilderType : IWritesMemory
  {
    protected PackageLoaderBuilderType()
    {
    }

    public abstract bool WriteMemory(uint address, ushort theInt);

    public bool WriteMemory(uint address, ushort[] data)
    {
      return false;
    }

    public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles)
    {
      return false;
    }
  }
}
