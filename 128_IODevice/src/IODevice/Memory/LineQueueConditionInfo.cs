/*
 * Implements IReadsMemory with fixed results for the bulk and string members: string-to-words
 * conversion gives false with a null result, reads give an empty array, and string conversions
 * give empty strings. Single-word reads and ReadId are left to subclasses.
 */
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
    abstract class LineQueueConditionInfo : IReadsMemory
    {
        public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
        {
            // The out parameter must be assigned on every return path, so it is set to null to go
            // with the false result.
            result = null;
            return false;
        }

        public string ConvertWordsToString(ushort[] words)
        {
            return string.Empty;
        }

        public ushort[] ReadMemory(uint address, uint length)
        {
            return new ushort[0];
        }

        public string ReadMemoryAsString(uint address, uint maxWords)
        {
            return string.Empty;
        }

        public abstract ushort ReadMemory(uint address);

        public abstract ushort ReadId(uint address);
    }
}
