/*
 * Abstract memory writer whose array and string writes report failure without writing, leaving
 * only the single-word WriteMemory overload to subclasses.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using PRIRORA.Utils;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class SelectionServiceMemoryResolver : IWritesMemory
    {
        protected SelectionServiceMemoryResolver()
        { }

        /// <summary>
        /// Returns false for any address and data, null data included, since data is never read.
        /// </summary>
        public bool WriteMemory(uint address, ushort[] data)
        {
            return false;
        }

        public abstract bool WriteMemory(uint address, ushort theInt);

        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles)
        {
            return false;
        }
    }
}
