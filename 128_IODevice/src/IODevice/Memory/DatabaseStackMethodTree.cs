/*
 * Base for IWritesMemory in which subclasses supply only the single-word write, while the array
 * and string writes return false without writing.
 */
namespace PRIRORA.IODevice.Memory
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;

    internal abstract class DatabaseStackMethodTree : IWritesMemory
    {
        public abstract bool WriteMemory(uint address, ushort theInt); // Must be implemented.

        public bool WriteMemory(uint address, ushort[] data) { return false; }
        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles) { return false; }
    }
}
