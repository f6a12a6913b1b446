/*
 * Abstract memory writer: subclasses supply single-word writes, while the array and string writes
 * always return false without writing anything.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory {
  internal abstract class DirectoryTypeDatabaseEditor : IWritesMemory {
    protected DirectoryTypeDatabaseEditor() { }
    public abstract bool WriteMemory(uint address, ushort theInt);
    public bool WriteMemory(uint address, ushort[] data) => false;

    public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles) => false;
  }
}
