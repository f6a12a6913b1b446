/*
 * Lets a subclass serve as an IReadsMemory source by supplying only single-word reads and ids;
 * block and string members return fixed empty results without reading memory.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;


namespace PRIRORA.IODevice.Memory
{
	internal abstract class ActivatorStreamGroupAttribute : IReadsMemory
	{
        // <==============    INHERITED IReadsMemory  ==============>
        public abstract ushort ReadMemory(uint address);
        public abstract ushort ReadId(uint address);
        /// <summary>
        /// Always sets result to null and returns false, so a caller must check the return value
        /// before touching the array.
        /// </summary>
        public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result) { result = null; return false; }
        public string ConvertWordsToString(ushort[] words) { return string.Empty; }
        public ushort[] ReadMemory(uint address, uint length) { return new ushort[] { }; }
        public string ReadMemoryAsString(uint address, uint maxWords) { return string.Empty; }

    }
}
