using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// A memory provider to support 'Read' command implementations.
    /// </summary>
    internal abstract class StubInvokerActivityService : IReadsMemory
    {
        /// <summary>
        /// <see cref="IReadsMemory.ConvertStringToWords" />
        /// </summary>
        public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
        {
            // Conversion always fails: result is null and false is returned, so callers must check
            // the return value before using result.
            result = null;
            return false;
        }
        /// <summary>
        /// <see cref="IReadsMemory.ConvertWordsToString" />
        /// </summary>
        public string ConvertWordsToString(ushort[] words)
        {
            // Decoding always yields an empty string, whatever words are passed, including null or
            // empty arrays.
            return string.Empty;
        }
        /// <summary>
        /// <see cref="IReadsMemory.ReadId" />
        /// </summary>
        public abstract ushort ReadId(uint address);
        /// <summary>
        /// <see cref="IReadsMemory.ReadMemory(uint)" />
        /// </summary>
        public abstract ushort ReadMemory(uint address);
        /// <summary>
        /// <see cref="IReadsMemory.ReadMemory(uint,uint)" />
        /// </summary>
        public ushort[] ReadMemory(uint address, uint length)
        {
            // Block reads return an empty array regardless of address or length; only single-word
            // ReadMemory and ReadId come from the subclass.
            return new ushort[0];
        }
        /// <summary>
        /// <see cref="IReadsMemory.ReadMemoryAsString" />
        /// </summary>
        public string ReadMemoryAsString(uint address, uint maxWords)
        {
            // String reads ignore address and maxWords and return an empty string.
            return string.Empty;
        }

    }
}
