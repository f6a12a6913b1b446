/*
 * Memory writer whose single-word WriteMemory is abstract; the array and string overloads never
 * call it.
 */
using System;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class StubQueueActivityQueue : IWritesMemory
    {
        protected StubQueueActivityQueue()
        {
        }

        public abstract bool WriteMemory(uint address, ushort theInt);

        /// <summary>
        /// Returns false for any address and data, including null or empty arrays, and writes
        /// nothing.
        /// </summary>
        public bool WriteMemory(uint address, ushort[] data)
        {
            return false;
        }

        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, PRIRORA.IODevice.StringWriteStyles styles)
        {
            return false;
        }
    }
}
