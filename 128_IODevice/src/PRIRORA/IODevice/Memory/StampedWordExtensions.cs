using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Helpers for a <see cref="uint"/> stamped word, which holds a 16-bit header ID in its lower half and a 16-bit data word in its upper half.
    /// </summary>
    public static class StampedWordExtensions
    {
        #region Infrastructural Construction Methods

        /// <summary>
        /// Mask of the lower half of a stamped word (the header ID)
        /// </summary>
        public const uint WordMask = 0xFFFF;

        /// <summary>
        /// For example, 0x12345678 gives header 0x5678 and word 0x1234.
        /// </summary>
        public static ushort GetHeaderId(this uint idStampedWord) => (ushort)(idStampedWord & WordMask);

        public static IEnumerable<ushort> GetHeaderIds(this IEnumerable<uint> idStampedWords) => idStampedWords.Select(GetHeaderId);

        /// <summary>
        /// Upper half of stamped word (the data word)
        /// </summary>
        public static ushort GetWord(this uint idStampedWord) => (ushort)(idStampedWord >> 16);

        public static IEnumerable<ushort> GetWords(this IEnumerable<uint> idStampedWords) => idStampedWords.Select(GetWord);

        /// <summary>
        /// Debug formatted
        /// </summary>
        /// <remarks>The format is as so:
        /// @111  1111:2222|3333:4444|5555:6666|7777:8888
        /// </remarks>
        public static string ToMemoryFormattedString(this IEnumerable<uint> idStampedWords)
        {
            var builder = new StringBuilder();

            void AddOffset(int number)
            {
                builder.Append("@").Append(number.ToString("x3")).Append("  ");
            }

            var offset = 0;
            foreach (var idStampedWord in idStampedWords)
            {
                // Starts a new line, prefixed with a hex offset, every 8 words; the output
                // therefore begins with a newline.
                if (offset % 8 == 0)
                {
                    builder.AppendLine();
                    AddOffset(offset);
                }
                builder.Append(idStampedWord.GetHeaderId().ToString("x4"));
                builder.Append(":");
                builder.Append(idStampedWord.GetWord().ToString("x4"));
                offset++;
                // The separator is omitted after the 8th word of each line; a final partial line
                // still ends with a trailing "|".
                if (offset % 8 != 0)
                {
                    builder.Append("|");
                }
            }
            var result = builder.ToString();
            return result;
        }

        #endregion Infrastructural Construction Methods
    }
}
