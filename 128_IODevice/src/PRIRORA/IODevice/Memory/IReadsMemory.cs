namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Read (from) session memory.
    /// </summary>
    public interface IReadsMemory
    {
        /// <summary>
        /// Convert a string to an array of words according to the given write styles.
        /// </summary>
        /// <param name="theString">The string to convert.</param>
        /// <param name="maxWords">Maximum number of WORDs in the result.</param>
        /// <param name="styles">Byte expansion style and byte order flags.</param>
        /// <param name="result">The converted words.</param>
        /// <returns>True if the string was zero terminated, false if the string was truncated.</returns>
        bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result);

        /// <summary>
        /// Convert an array of words to a string.
        /// </summary>
        /// <param name="words">The words to convert.</param>
        /// <returns>The converted string.</returns>
        string ConvertWordsToString(ushort[] words);

        /// <summary>
        /// The <see cref="ushort"/> at the given address
        /// </summary>
        /// <param name="address">The base-element-offset 13-bit address for the ushort</param>
        /// <returns></returns>
        ushort ReadMemory(uint address);

        /// <summary>
        /// Read the requested number of <see cref="ushort"/> values from the memory
        /// </summary>
        /// <param name="address">The base 13-bit address of the ushorts</param>
        /// <param name="length">The number of ushorts to read</param>
        /// <returns>The array of the requested wiords</returns>
        ushort[] ReadMemory(uint address, uint length);

        /// <summary>
        /// Read an array of words and return them as a String encoded according to theTextEncoding.
        /// This may return a Unicode string, ASCII string, etc. This method works in big-endian mode,
        /// where the first word's low-order character transits to the operating thread first.
        /// </summary>
        /// <param name="address">Location to read in operation memory.</param>
        /// <param name="maxWords">Maximum number of WORDS to read. The output buffer size is twice this
        /// (one WORD per byte).</param>
        /// <returns>byte-expanded C# (16-bit) Unicode string.</returns>
        string ReadMemoryAsString(uint address, uint maxWords);

        /// <summary>
        /// Read the header ID word from some location in memory.
        /// </summary>
        /// <param name="address">Base word offset for word + header entry.</param>
        /// <returns>contents of header ID word.</returns>
        ushort ReadId(uint address);
    }
}
