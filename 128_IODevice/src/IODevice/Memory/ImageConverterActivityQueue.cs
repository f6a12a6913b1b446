/*
 * Exposes a memory-reading interface in which only the single-word ReadMemory and ReadId are left
 * abstract for subclasses; the conversion, block-read and string-read members ignore their
 * arguments and return fixed values.
 */
using System;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class ImageConverterActivityQueue : IReadsMemory
    {
        protected ImageConverterActivityQueue()
        {
        }

        /// <summary>
        /// Always returns false, and result is null because that is the default for an array type.
        /// </summary>
        public bool ConvertStringToWords(string theString, ushort maxWords, PRIRORA.IODevice.StringWriteStyles styles, out ushort[] result)
        {
            result = default;
            return false;
        }

        public string ConvertWordsToString(ushort[] words)
        {
            return string.Empty;
        }

        public abstract ushort ReadMemory(uint address);

        public ushort[] ReadMemory(uint address, uint length)
        {
            return new ushort[] { };
        }

        public string ReadMemoryAsString(uint address, uint maxWords)
        {
            return string.Empty;
        }

        public abstract ushort ReadId(uint address);
    }
}
