/*
 * Lets a subclass serve as an IWritesMemory target by implementing only single-word writes; array
 * and string writes return false without writing anything.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;


namespace PRIRORA.IODevice.Memory
{
	internal abstract class StreamSerializerGroupAttribute : IWritesMemory
	{
        // <==============    INHERITED IWritesMemory   ==============>
        public abstract bool WriteMemory(uint address, ushort theInt);
        public bool WriteMemory(uint address, ushort[] data) { return false; }
        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles) { return false; }
    }
}
