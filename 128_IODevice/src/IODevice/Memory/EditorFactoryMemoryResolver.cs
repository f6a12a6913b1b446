/*
 * Abstract memory reader whose bulk, string and conversion methods return fixed empty results,
 * while single-word reads and ID reads are left to subclasses.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class EditorFactoryMemoryResolver : IReadsMemory
    {
        protected EditorFactoryMemoryResolver()
        { }

        public ushort[] ReadMemory(uint address, uint length)
        {
            // Gives a zero-length array rather than null, whatever address and length are passed.
            return new ushort[0];
        }

        public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
        {
            // Conversion fails for any input: result is set to null and the method returns false.
            result = null;
            return false;
        }

        public string ConvertWordsToString(ushort[] words)
        {
            return String.Empty;
        }

        public string ReadMemoryAsString(uint address, uint maxWords)
        {
            return string.Empty;
        }

        public abstract ushort ReadMemory(uint address);
        public abstract ushort ReadId(uint address);
    }
}
