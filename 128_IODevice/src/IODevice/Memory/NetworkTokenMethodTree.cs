/*
 * Base for IReadsMemory in which subclasses supply single-word ReadMemory and ReadId, while the
 * block read, string read and both word/string conversions return fixed empty or failed results.
 */
namespace PRIRORA.IODevice.Memory
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.Utils;

    internal abstract class NetworkTokenMethodTree : IReadsMemory
    {
        public abstract ushort ReadMemory(uint address);
        public abstract ushort ReadId(uint address);

        public ushort[] ReadMemory(uint address, uint length)
        {
            return new ushort[0];
        }

        public string ReadMemoryAsString(uint address, uint maxWords)
        {
            return string.Empty;
        }

        /// <summary>
        /// Always sets result to null and returns false, so callers must check the return value
        /// before using result.
        /// </summary>
        public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
        {
            result = null;
            return false; 
        }

        public string ConvertWordsToString(ushort[] words)
        {
            return string.Empty;
        }
    }
}
